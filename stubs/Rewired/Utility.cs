// Stand-in for the input library core (Rewired), which is not in the repository: the utility
// classes of Rewired.Utils.Classes.Utility and Rewired.Utils.Attributes that the plug-ins call.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rewired.Utils.Attributes {

    /// <summary>
    /// Marks a static method that native code calls back through a delegate of the given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute {
        public readonly Type delegateType;

        public MonoPInvokeCallbackAttribute(Type delegateType) {
            this.delegateType = delegateType;
        }
    }
}

namespace Rewired.Utils.Classes.Utility {

    /// <summary>
    /// Hands out numbers for objects, so native code can be given a number as a callback's
    /// context and the callback can find the object again. Numbers start at 1; safe across threads.
    /// </summary>
    public class ObjectInstanceTracker {

        public static readonly ObjectInstanceTracker Default = new ObjectInstanceTracker();

        private readonly Dictionary<uint, object> _instances = new Dictionary<uint, object>();
        private uint _lastId;

        public uint Register(object instance) {
            lock(_instances) {
                do { _lastId++; } while(_lastId == 0 || _instances.ContainsKey(_lastId));
                _instances[_lastId] = instance;
                return _lastId;
            }
        }

        public void Unregister(uint id) {
            lock(_instances) {
                _instances.Remove(id);
            }
        }

        public bool TryGetInstance<T>(uint id, out T instance) where T : class {
            object value;
            lock(_instances) {
                _instances.TryGetValue(id, out value);
            }
            instance = value as T;
            return instance != null;
        }
    }

    /// <summary>
    /// Keeps up to a number of returned objects for reuse and makes new ones when none is kept.
    /// </summary>
    public class ObjectPool<T> where T : class {

        private readonly Stack<T> _items = new Stack<T>();
        private readonly int _maxSize;
        private readonly Func<T> _create;
        private readonly Action<T> _onReturn;

        public ObjectPool(int maxSize, Func<T> create, Action<T> onReturn = null) {
            _maxSize = maxSize;
            _create = create;
            _onReturn = onReturn;
        }

        public T Get() {
            lock(_items) {
                if(_items.Count > 0) return _items.Pop();
            }
            return _create();
        }

        public void Return(T item) {
            if(item == null) return;
            if(_onReturn != null) _onReturn(item);
            lock(_items) {
                if(_items.Count < _maxSize) _items.Push(item);
            }
        }
    }

    /// <summary>
    /// The time since the process started it, by a monotonic clock.
    /// </summary>
    public class Stopwatch {

        public static readonly Stopwatch Global = new Stopwatch();

        private readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

        public double elapsedSeconds {
            get { return _clock.Elapsed.TotalSeconds; }
        }
    }

    /// <summary>
    /// Hands messages to a worker thread, which passes them to the handler in order. It keeps at
    /// most maxLength waiting messages (a new one pushes out the oldest) and handles at most
    /// maxPerSecond a second. The stand-in keeps no other settings: the third and fourth
    /// arguments are accepted and not used.
    /// </summary>
    public class ThreadedMessageQueue<T> : IDisposable {

        private readonly Queue<T> _messages = new Queue<T>();
        private readonly int _maxLength;
        private readonly TimeSpan _interval;
        private readonly Action<T> _handler;
        private readonly Thread _thread;
        private bool _disposed;

        public ThreadedMessageQueue(int maxLength, int maxPerSecond, int unused0, bool unused1, Action<T> handler) {
            _maxLength = Math.Max(1, maxLength);
            _interval = maxPerSecond > 0 ? TimeSpan.FromSeconds(1.0 / maxPerSecond) : TimeSpan.Zero;
            _handler = handler;
            _thread = new Thread(Run) { IsBackground = true, Name = "ThreadedMessageQueue" };
            _thread.Start();
        }

        public void Enqueue(T message) {
            lock(_messages) {
                if(_disposed) return;
                while(_messages.Count >= _maxLength) _messages.Dequeue();
                _messages.Enqueue(message);
                Monitor.Pulse(_messages);
            }
        }

        private void Run() {
            while(true) {
                T message;
                lock(_messages) {
                    while(_messages.Count == 0 && !_disposed) Monitor.Wait(_messages);
                    if(_disposed) return;
                    message = _messages.Dequeue();
                }
                _handler(message);
                if(_interval > TimeSpan.Zero) Thread.Sleep(_interval);
            }
        }

        /// <summary>
        /// Drops the waiting messages and waits for the worker to finish the one it is handling.
        /// </summary>
        public void Dispose() {
            lock(_messages) {
                if(_disposed) return;
                _disposed = true;
                _messages.Clear();
                Monitor.PulseAll(_messages);
            }
            if(Thread.CurrentThread != _thread) _thread.Join();
        }
    }
}
