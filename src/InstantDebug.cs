/*
 * Shows short debug lines in the Text component on the same object, keyed by an integer slot.
 * SetData stores a line with its time. While debugging is on, Refresh rebuilds the label from
 * every stored line each frame, and a coroutine drops slots not updated for over a second. The
 * on/off flag is static and saved to configuration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using uLink;

using Rect = UnityEngine.Rect;

// ReSharper disable once CheckNamespace
public class InstantDebug : Singleton<InstantDebug>
{
    public static DebugLoggingLevel LoggingLevel;

    public InstantDebug()
    {
        _builder = new StringBuilder();
        _lastUpdate = new Dictionary<int, double>();
        _data = new Dictionary<int, string>();
    }

    public static bool IsDebug { get; private set; }

    private Text _label;

    private Dictionary<int, string> _data;
    private Dictionary<int, double> _lastUpdate;
    private StringBuilder _builder;

    private void Start()
    {
        _label = GetComponent<Text>();
        StartCoroutine( SlowUpdate() );

        SetEnabled(ConfigurationManager.GetInt( "HWConfig_IsDebug", 0 ) == 1);
    }

    private void Update()
    {
        if ( !IsDebug )
        {
            return;
        }

        Refresh();
    }

    private IEnumerator SlowUpdate()
    {
        // Runs until the label is gone, checking once a second. Stale keys are collected first and
        // removed afterwards, because a Dictionary cannot be changed while it is enumerated.
        while ( _label != null )
        {
            if ( IsDebug )
            {
                var keysToDelete = new List<int>();
                foreach ( var entry in _lastUpdate )
                {
                    if ( Time.time - entry.Value > 1d )
                    {
                        keysToDelete.Add( entry.Key );
                    }
                }

                foreach ( var key in keysToDelete )
                {
                    _data.Remove( key );
                    _lastUpdate.Remove( key );
                }
            }

            yield return new WaitForSeconds( 1 );
        }
    }

    public void SetData( int index, string data, DebugLoggingLevel level)
    {
        if ( !IsDebug )
        {
            return;
        }

        // Levels compare by enum order, so only lines at or above LoggingLevel are stored.
        if ( level < LoggingLevel )
        {
            return;
        }

        _data[ index ] = data;
        _lastUpdate[ index ] = Time.time;
        Refresh();
    }

    private void Refresh()
    {
        // Setting Length to 0 clears the builder but reuses its buffer; line order follows the
        // dictionary's enumeration.
        _builder.Length = 0;

        foreach ( var data in _data )
        {
            _builder.Append( data.Value );
            _builder.Append( "\n" );
        }

        _label.text = _builder.ToString();
    }

    public void SetEnabled( bool val )
    {
        // On a server this returns early, so the flag and the saved setting stay as they were.
        if ( uLink.Network.isServer )
        {
            return;
        }

        // Turning off blanks the label at once, since Update stops refreshing it.
        if ( !val )
        {
            _label.text = string.Empty;
        }

        IsDebug = val;

        ConfigurationManager.SetInt( "HWConfig_IsDebug", val ? 1 : 0 );
    }
}
