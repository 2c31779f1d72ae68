/*
 * Hands out BitStreamPooled wrappers in two ways. Frame leases come from a fixed array walked by
 * an index that EndFrame resets, so a frame lease is cleared and handed out again after the next
 * EndFrame and must not be kept past it; calls that run past the array get throwaway streams.
 * Long-term streams come from a queue seeded with 50, grow on demand, are counted in
 * _currentlyInUse and return to the queue through Release. _streamMapping maps each long-term
 * BitStream to its wrapper for the bare-stream Release and the leak dumps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using uLink;
using UnityEngine;
using BitStream = uLink.BitStream;

public class BitStreamPool
{
    private const int FRAME_LEASE_POOL_MIN_SIZE = 500;

    /// <summary>
    /// Only long-term wrappers are added and entries are never removed, so this holds every
    /// long-term stream created, whether in use or queued.
    /// </summary>
    public Dictionary<BitStream, BitStreamPooled> _streamMapping;

    private readonly Queue<BitStreamPooled> _longTermPool;
    private BitStreamPooled[] _frameLeasePool;
    private int _currentlyInUse;
    private int _frameLeaseIndex = -1;

    /// <summary>
    /// Threshold for the size log in GetStream; each crossing raises it by 10000, so logs appear at
    /// 50001, then 60001 in use, and so on.
    /// </summary>
    private int _nextWarning = 50000;

    public BitStreamPool()
    {
        _longTermPool = new Queue<BitStreamPooled>();
        _frameLeasePool = new BitStreamPooled[FRAME_LEASE_POOL_MIN_SIZE];
        _streamMapping = new Dictionary<BitStream, BitStreamPooled>();
        _currentlyInUse = 0;

        for (var a = 0; a < 50; a++)
        {
            var message = new BitStreamPooled { FrameLease = false };
            _longTermPool.Enqueue( message );
            _streamMapping[message.Stream] = message;
        }

        for (var a = 0; a < _frameLeasePool.Length; a++)
        {
            _frameLeasePool[a] = new BitStreamPooled
            {
                FrameLease = true
            };
        }
    }

    /// <summary>
    /// Existing slots are kept up to the smaller of the two sizes, added slots get new frame
    /// leases, and shrinking drops the tail slots.
    /// </summary>
    public void ChangePoolSize( uint size )
    {
        BitStreamPooled[] previousArray = _frameLeasePool;
        _frameLeasePool = new BitStreamPooled[size];
        for (int x = 0; x < _frameLeasePool.Length; x++)
        {
            if( x < previousArray.Length )
            {
                _frameLeasePool[x] = previousArray[x];
            }
            else
            {
                _frameLeasePool[x] = new BitStreamPooled
                {
                    FrameLease = true
                };
            }
        }
    }

    public BitStreamPooled GetNonBufferedRPCLease()
    {
        BitStreamPooled ret = GetFrameLease();
        ret.WritePlaceholderRPCData();
        return ret;
    }

    public BitStreamPooled GetFrameLease()
    {
        // The index starts at -1, so the first call of a frame gets slot 0; with 500 slots the
        // 501st call sees index 500 and gets a new stream that is not stored.
        _frameLeaseIndex++;
        if (_frameLeaseIndex >= _frameLeasePool.Length)
        {
            return new BitStreamPooled
            {
                FrameLease = true
            };
        }

        BitStreamPooled ret = _frameLeasePool[_frameLeaseIndex];
        ret.Clear();
        return ret;
    }

    public void EndFrame()
    {
        if (_frameLeaseIndex >= _frameLeasePool.Length)
        {
            Debug.Log("Frame lease stream pool exceeded by " + (_frameLeaseIndex - _frameLeasePool.Length));
        }
        _frameLeaseIndex = -1;
    }
    
    public BitStreamPooled GetBufferedRPCLease( int location )
    {
        BitStreamPooled ret = GetStream( true, location );
        return ret;
    }

    public BitStreamPooled GetStream( bool longterm = false, int sourceId = 0 )
    {
        if( !longterm )
        {
            return GetFrameLease();
        }
        _currentlyInUse++;

        if( _currentlyInUse > _nextWarning )
        {
            _nextWarning += 10000; 
            Debug.Log( "BitStreamPool in use getting very large: " + _currentlyInUse );
        }

        // When the queue is empty the pool grows by one stream, registered in _streamMapping so
        // the bare-stream Release overload can find it later.
        if( _longTermPool.Count == 0 )
        {
            var generated = new BitStreamPooled();
            _streamMapping[generated.Stream] = generated;
            generated.SourceId = sourceId;

            return generated;
        }

        BitStreamPooled stream = _longTermPool.Dequeue();
        stream.SourceId = sourceId;
        stream.IsWild = true;
        return stream;

    }

    public void Release( BitStreamPooled instance )
    {
        // Frame leases belong to the frame array and never enter the long-term queue or the in-use
        // count.
        if( instance == null || instance.FrameLease )
        { 
            return;
        }

        _currentlyInUse--;
        instance.Clear();
        instance.IsWild = false;

        _longTermPool.Enqueue( instance );


    }

    public void Release(BitStream stream)
    {
        if(stream == null)
        {
            return;
        }

        // The stream must be a long-term one from this pool, since the dictionary indexer throws
        // for an unknown key.
        BitStreamPooled instance = _streamMapping[stream];

        _currentlyInUse--;
        instance.Clear();
        instance.IsWild = false;
        _longTermPool.Enqueue( instance );
    }

    public void DumpStreamLeaks( StringBuilder sb )
    {
        // Grouping covers all mapped streams, queued ones included, each counted under the
        // SourceId it last received.
        var toReport = _streamMapping.GroupBy( x => x.Value.SourceId );

        foreach( var report in toReport )
        {
            sb.AppendLine( "\t" + report.Key + " - " + report.Count() );
        }
    }

    public string[] DumpStreamLeaksRaw()
    {
        var toReport = _streamMapping.GroupBy( x => x.Value.SourceId );
        var toReturn = new List<string>();
        foreach( var report in toReport )
        {
            toReturn.Add( report.Count().ToString() );
        }
        return toReturn.ToArray();
    }

    public string[] DumpStreamLeakNamesRaw()
    {
        var toReport = _streamMapping.GroupBy( x => x.Value.SourceId );
        var toReturn = new List<string>();
        foreach( var report in toReport )
        {
            toReturn.Add( "BitStream: " + report.Key );
        }
        return toReturn.ToArray();
    }

    public int GetCountInUse()
    {
        return _currentlyInUse;
    }
}
