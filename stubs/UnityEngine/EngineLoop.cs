// Stand-in for the Unity player loop (no Unity counterpart in the API): drives lifecycle messages, coroutines, Invoke timers and deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }
        enum WaitKind { NextFrame, Seconds, EndOfFrame, FixedUpdate, Child, Custom, Async }
        sealed class InvokeEntry
        {
            public MonoBehaviour Owner; public string Method; public double At; public float Repeat; public bool Cancelled;
        }
        sealed class PendingDestroy { public Object Target; public double At; }

        static readonly Dictionary<Type, Messages> _messages = new Dictionary<Type, Messages>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly Dictionary<Coroutine, WaitKind> _waitKinds = new Dictionary<Coroutine, WaitKind>();
        static readonly Dictionary<Coroutine, int> _resumeFrame = new Dictionary<Coroutine, int>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<PendingDestroy> _destroys = new List<PendingDestroy>();
        static bool _inEndOfFrame;

        #region Public API
        public static void RunFrame(float deltaTime)
        {
            if (deltaTime < 0f || float.IsNaN(deltaTime)) deltaTime = 0f;
            Time._frameCount++;
            float d = Math.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
            Time._deltaTime = d;
            Time._time += d;

            RunStarts();
            while (Time.timeScale > 0f && Time._fixedTime + Time._fixedDeltaTime <= Time._time + 1e-5f) {
                Time._fixedTime += Time._fixedDeltaTime;
                Time._inFixedTimeStep = true;
                try {
                    ForEachBehaviour(m => m.FixedUpdate);
                    ResumeCoroutines(WaitKind.FixedUpdate);
                } finally { Time._inFixedTimeStep = false; }
            }
            RunStarts();
            ForEachBehaviour(m => m.Update);
            RunInvokes();
            ResumeCoroutines(null);
            ForEachBehaviour(m => m.LateUpdate);
            // WaitForEndOfFrame coroutines resume right after LateUpdate, since this loop renders
            // nothing; in Unity they resume after the frame has been rendered.
            _inEndOfFrame = true;
            try { ResumeCoroutines(WaitKind.EndOfFrame); } finally { _inEndOfFrame = false; }
            RunDestroys();
            Compact();
        }

        public static void Run(int maxFrames = -1)
        {
            var clock = Stopwatch.StartNew();
            int frames = 0;
            double last = 0;
            while (!Application._quitRequested && (maxFrames < 0 || frames < maxFrames)) {
                // A targetFrameRate of zero or less paces frames at 60 per second here; in Unity
                // the default of -1 lets a desktop player with vSync off run as fast as it can.
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double target = 1.0 / fps;
                double now = clock.Elapsed.TotalSeconds;
                float dt = frames == 0 ? (float)target : (float)(now - last);
                last = now;
                RunFrame(dt);
                frames++;
                if (Application._quitRequested) break;
                double wait = now + target - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            if (Application._quitRequested) {
                foreach (var mb in _behaviours.ToArray())
                    if (!mb._destroyed && mb._onEnableCalled) Call(mb, GetMessages(mb.GetType()).OnApplicationQuit);
                try { Application.RaiseQuitting(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static void Reset()
        {
            foreach (var o in Object.LiveSnapshot()) {
                if (o._destroyed) continue;
                if (o is GameObject g) { if (g._transform._parent == null) DestroyGameObject(g); }
                else if (!(o is Component)) o.DestroyNow();
            }
            foreach (var o in Object.LiveSnapshot()) o.MarkDestroyed();
            lock (Object.RegistryLock) Object.Registry.Clear();
            _behaviours.Clear(); _pendingStart.Clear(); _coroutines.Clear(); _waitKinds.Clear(); _resumeFrame.Clear();
            _invokes.Clear(); _destroys.Clear();
            Time.ResetAll();
            Application._quitRequested = false;
            Application.ResetLogListeners();
        }
        #endregion

        #region Messages
        static Messages GetMessages(Type t)
        {
            lock (_messages) {
                Messages m;
                if (_messages.TryGetValue(t, out m)) return m;
                m = new Messages {
                    Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"), Update = Find(t, "Update"),
                    LateUpdate = Find(t, "LateUpdate"), FixedUpdate = Find(t, "FixedUpdate"), OnDisable = Find(t, "OnDisable"),
                    OnDestroy = Find(t, "OnDestroy"), OnApplicationQuit = Find(t, "OnApplicationQuit")
                };
                _messages[t] = m;
                return m;
            }
        }
        static MethodInfo Find(Type t, string name)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType) {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
            }
            return null;
        }
        static object Call(Object target, MethodInfo m)
        {
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
            return null;
        }
        internal static void CallMessage(Object target, string name) { Call(target, Find(target.GetType(), name)); }

        internal static void RegisterBehaviour(MonoBehaviour mb) { _behaviours.Add(mb); }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb._destroyed) return;
            if (!mb._awoken) {
                mb._awoken = true;
                Call(mb, GetMessages(mb.GetType()).Awake);
            }
            if (mb._enabled && !mb._destroyed && mb._gameObject != null && mb._gameObject.activeInHierarchy) DoEnable(mb);
        }
        internal static void DoEnable(MonoBehaviour mb)
        {
            if (mb._onEnableCalled || mb._destroyed) return;
            mb._onEnableCalled = true;
            if (!mb._started && !mb._startQueued) { mb._startQueued = true; _pendingStart.Add(mb); }
            Call(mb, GetMessages(mb.GetType()).OnEnable);
        }
        internal static void DoDisable(MonoBehaviour mb)
        {
            if (!mb._onEnableCalled) return;
            mb._onEnableCalled = false;
            Call(mb, GetMessages(mb.GetType()).OnDisable);
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            var list = new List<GameObject>();
            Collect(go, list, true);
            foreach (var g in list) {
                if (g._destroyed || g.activeInHierarchy != nowActive) continue;
                foreach (var c in g._components.ToArray()) {
                    if (!(c is MonoBehaviour mb) || mb._destroyed) continue;
                    if (nowActive) AwakeAndEnable(mb);
                    else { DoDisable(mb); StopCoroutines(mb, x => true); }
                }
            }
        }
        static void Collect(GameObject g, List<GameObject> list, bool root)
        {
            if (!root && !g._activeSelf) return;
            list.Add(g);
            foreach (var ch in g._transform._children.ToArray()) Collect(ch._gameObject, list, false);
        }

        static void RunStarts()
        {
            while (_pendingStart.Count > 0) {
                var batch = _pendingStart.ToArray();
                _pendingStart.Clear();
                foreach (var mb in batch) {
                    mb._startQueued = false;
                    if (mb._destroyed || mb._started || !mb._onEnableCalled) continue;
                    mb._started = true;
                    var r = Call(mb, GetMessages(mb.GetType()).Start) as IEnumerator;
                    if (r != null && !mb._destroyed && mb._gameObject.activeInHierarchy) StartCoroutine(mb, r, "Start");
                }
            }
        }

        static void ForEachBehaviour(Func<Messages, MethodInfo> pick)
        {
            int n = _behaviours.Count;
            for (int i = 0; i < n && i < _behaviours.Count; i++) {
                var mb = _behaviours[i];
                if (mb._destroyed || !mb._started || !mb._onEnableCalled) continue;
                var m = pick(GetMessages(mb.GetType()));
                if (m != null) Call(mb, m);
            }
        }
        #endregion

        #region Destroy
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (_destroys.Any(p => ReferenceEquals(p.Target, obj) && p.At <= Time._time + t)) return;
            obj._destroyPending = true;
            _destroys.Add(new PendingDestroy { Target = obj, At = Time._time + Math.Max(0f, t) });
        }

        static void RunDestroys()
        {
            for (int guard = 0; guard < 16; guard++) {
                var due = _destroys.Where(p => p.At <= Time._time + 1e-6).ToList();
                if (due.Count == 0) break;
                _destroys.RemoveAll(p => due.Contains(p));
                foreach (var p in due) if (!p.Target._destroyed) p.Target.DestroyNow();
            }
        }

        internal static void TeardownBehaviour(MonoBehaviour mb)
        {
            if (mb._destroyed) return;
            DoDisable(mb);
            StopCoroutines(mb, x => true);
            CancelInvoke(mb, null);
            if (mb._awoken) Call(mb, GetMessages(mb.GetType()).OnDestroy);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go._destroyed) return;
            var all = new List<GameObject>();
            CollectAll(go, all);
            foreach (var g in all)
                foreach (var c in g._components.ToArray())
                    if (c is MonoBehaviour mb && !mb._destroyed) { DoDisable(mb); StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
            foreach (var g in all)
                foreach (var c in g._components.ToArray())
                    if (c is MonoBehaviour mb && !mb._destroyed && mb._awoken) Call(mb, GetMessages(mb.GetType()).OnDestroy);
            var t = go._transform;
            t._parent?._children.Remove(t);
            t._parent = null;
            foreach (var g in all) {
                foreach (var c in g._components) c.MarkDestroyed();
                g.MarkDestroyed();
            }
        }
        static void CollectAll(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (var ch in g._transform._children.ToArray()) CollectAll(ch._gameObject, list);
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            if (c.Finished) return;
            if (c.Owner._destroyed || c.Owner._gameObject == null || !c.Owner._gameObject.activeInHierarchy) { Finish(c, false); return; }
            bool more;
            try { more = c.Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e, c.Owner); Finish(c, true); return; }
            if (c.Finished) return;
            if (!more) { Finish(c, true); return; }
            SetWait(c, c.Routine.Current);
        }

        static void SetWait(Coroutine c, object y)
        {
            c.Waiting = y;
            _resumeFrame[c] = _inEndOfFrame || Time._frameCount == 0 ? Time._frameCount + 1 : Time._frameCount + 1;
            WaitKind k;
            if (y is WaitForSeconds ws) { k = WaitKind.Seconds; c.ResumeAt = Time._time + ws.m_Seconds; }
            else if (y is WaitForEndOfFrame) { k = WaitKind.EndOfFrame; _resumeFrame[c] = _inEndOfFrame ? Time._frameCount + 1 : Time._frameCount; }
            else if (y is WaitForFixedUpdate) k = WaitKind.FixedUpdate;
            else if (y is Coroutine child) { k = WaitKind.Child; if (child.Finished) _resumeFrame[c] = Time._frameCount; }
            else if (y is CustomYieldInstruction) k = WaitKind.Custom;
            else if (y is AsyncOperation) k = WaitKind.Async;
            else if (y is IEnumerator nested) {
                _waitKinds[c] = WaitKind.Child;
                var ch = StartCoroutine(c.Owner, nested, null);
                c.Waiting = ch;
                if (ch.Finished && !c.Finished && c.Waiting == ch) Step(c);
                return;
            } else k = WaitKind.NextFrame;
            _waitKinds[c] = k;
        }

        static void Finish(Coroutine c, bool resumeWaiters)
        {
            if (c.Finished) return;
            c.Finished = true;
            _waitKinds.Remove(c);
            _resumeFrame.Remove(c);
            if (!resumeWaiters) return;
            foreach (var w in _coroutines.ToArray())
                if (!w.Finished && ReferenceEquals(w.Waiting, c)) Step(w);
        }

        static void ResumeCoroutines(WaitKind? phase)
        {
            foreach (var c in _coroutines.ToArray()) {
                if (c.Finished) continue;
                if (c.Owner._destroyed || c.Owner._gameObject == null || !c.Owner._gameObject.activeInHierarchy) { Finish(c, false); continue; }
                WaitKind k;
                if (!_waitKinds.TryGetValue(c, out k)) continue;
                int rf;
                _resumeFrame.TryGetValue(c, out rf);
                bool go;
                if (phase == WaitKind.FixedUpdate) go = k == WaitKind.FixedUpdate;
                else if (phase == WaitKind.EndOfFrame) go = k == WaitKind.EndOfFrame && Time._frameCount >= rf;
                else {
                    switch (k) {
                        case WaitKind.NextFrame: go = Time._frameCount >= rf; break;
                        case WaitKind.Seconds: go = Time._frameCount >= rf && Time._time >= c.ResumeAt; break;
                        case WaitKind.Child: go = ((Coroutine)c.Waiting).Finished; break;
                        case WaitKind.Custom: go = !((CustomYieldInstruction)c.Waiting).keepWaiting; break;
                        case WaitKind.Async: go = ((AsyncOperation)c.Waiting).isDone; break;
                        default: go = false; break;
                    }
                }
                if (go) Step(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in _coroutines.ToArray())
                if (!c.Finished && ReferenceEquals(c.Owner, owner) && match(c)) Finish(c, false);
        }
        #endregion

        #region Invoke
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            _invokes.Add(new InvokeEntry { Owner = owner, Method = method, At = Time._time + Math.Max(0f, time), Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (var e in _invokes) if (ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method)) e.Cancelled = true;
            _invokes.RemoveAll(e => e.Cancelled);
        }
        static void RunInvokes()
        {
            foreach (var e in _invokes.Where(x => x.At <= Time._time + 1e-6).OrderBy(x => x.At).ToList()) {
                if (e.Cancelled) continue;
                if (e.Owner._destroyed) { e.Cancelled = true; continue; }
                if (e.Repeat > 0f) e.At += e.Repeat; else e.Cancelled = true;
                var m = MonoBehaviour.FindMethod(e.Owner.GetType(), e.Method);
                if (m == null || m.GetParameters().Length != 0) {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    continue;
                }
                Call(e.Owner, m);
            }
            _invokes.RemoveAll(x => x.Cancelled);
        }
        #endregion

        static void Compact()
        {
            if (_behaviours.Count > 64 && Time._frameCount % 64 == 0) _behaviours.RemoveAll(b => b._destroyed);
            _coroutines.RemoveAll(c => c.Finished);
        }
    }
}
