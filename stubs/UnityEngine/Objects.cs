// Stand-in for the Unity engine: objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static Object Instantiate(Object original)
        {
            if (original is Component c) return ((GameObject)Instantiate(c.gameObject)).GetComponent(c.GetType());
            if (!(original is GameObject g))
            {
                var copy = original.Copy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var clone = g.CloneTree(null);
            clone.name += "(Clone)";
            clone.transform.localPosition = g.transform.position;
            clone.Wake();
            return clone;
        }

        internal Object Copy() => (Object)MemberwiseClone();

        public static void Destroy(Object obj)
        {
            if ((object)obj != null) Engine.Destroy(obj);
        }

        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            return ReferenceEquals(this, other) || (destroyed && other is Object o && o.destroyed);
        }

        public override int GetHashCode() => base.GetHashCode();

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform { gameObject = this };
            components.Add(_transform);
            Engine.objects.Add(this);
        }

        public Transform transform => _transform;
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Internal in this stub, whereas Unity exposes activeInHierarchy publicly.
        /// </summary>
        internal bool activeInHierarchy =>
            activeSelf && ((object)_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) SendActive(value);
        }

        void SendActive(bool on)
        {
            foreach (var c in components.ToArray())
                if (c is Behaviour b && b.enabled) Engine.Send(c, on ? "OnEnable" : "OnDisable");
            foreach (var t in _transform.children.ToArray())
                if (t.gameObject.activeSelf) t.gameObject.SendActive(on);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponentInChildren(Type type)
        {
            var c = GetComponent(type);
            if ((object)c != null) return c;
            foreach (var t in _transform.children)
            {
                c = t.gameObject.GetComponentInChildren(type);
                if ((object)c != null) return c;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return _transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            Wake(c);
            return c;
        }

        void Wake(Component c)
        {
            if (!(c is MonoBehaviour b)) return;
            Engine.Send(b, "Awake");
            // Awake is sent even when the object is inactive, unlike Unity, which holds off Awake
            // until the object first becomes active.
            if (activeInHierarchy && b.enabled && !b.destroyed) Engine.Send(b, "OnEnable");
            Engine.pendingStart.Add(b);
        }

        internal void Wake()
        {
            foreach (var c in components.ToArray()) Wake(c);
            foreach (var t in _transform.children.ToArray()) t.gameObject.Wake();
        }

        internal GameObject CloneTree(Transform parent)
        {
            var g = new GameObject(name) { activeSelf = activeSelf };
            var t = g._transform;
            t.localPosition = _transform.localPosition;
            t.localScale = _transform.localScale;
            t.localRotation = _transform.localRotation;
            t.eulerAngles = _transform.eulerAngles;
            if ((object)parent != null) t.Attach(parent);
            foreach (var c in components)
            {
                if (c is Transform || c.destroyed) continue;
                // A shallow member copy, so fields of the copy that refer to objects inside the
                // cloned hierarchy still point at the originals, unlike Unity, which remaps them
                // to the clones.
                var copy = (Component)c.Copy();
                copy.gameObject = g;
                if (copy is MonoBehaviour m) m.started = false;
                g.components.Add(copy);
            }
            foreach (var child in _transform.children) child.gameObject.CloneTree(t);
            return g;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null);

        /// <summary>
        /// When no component has the method, nothing happens, unlike Unity's default, which logs an
        /// error for a message with no receiver.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.ToArray())
                if (!c.destroyed) Engine.Send(c, methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Animation animation => gameObject.GetComponent<Animation>();

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!destroyed && gameObject.activeInHierarchy) Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.routines.Add(c);
            c.Step();
            return c;
        }
    }

    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly int startFrame;
        object waitFor;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            startFrame = Engine.inFrame ? Engine.FrameCount : -1;
        }

        internal void Step()
        {
            if (owner.destroyed) finished = true;
            if (finished || !Ready(waitFor)) return;
            while (true)
            {
                var top = stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        if (stack.Count == 0) { finished = true; return; }
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    finished = true;
                    return;
                }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                waitFor = top.Current;
                return;
            }
        }

        /// <summary>
        /// Only WWW and AsyncOperation are waited on, so any other yielded value, a Coroutine
        /// included, resumes on the next frame, unlike Unity, which waits for a yielded Coroutine
        /// to finish.
        /// </summary>
        static bool Ready(object w)
        {
            if (w is WWW www) return www.isDone;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 eulerAngles { get; set; }

        public Vector3 position
        {
            // World position is the sum of the parents' local positions, ignoring their rotation
            // and scale, unlike Unity.
            get => (object)_parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = (object)_parent == null ? value : value - _parent.position;
        }

        public Transform parent
        {
            get => _parent;
            set
            {
                for (var p = value; (object)p != null; p = p._parent)
                    if (ReferenceEquals(p, this)) return;
                var world = position;
                Attach(value);
                position = world;
            }
        }

        internal void Attach(Transform p)
        {
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            // Only adds to eulerAngles and leaves localRotation unchanged, unlike Unity, where
            // rotating changes the rotation itself.
            eulerAngles += new Vector3(xAngle, yAngle, zAngle);
        }

        public Transform FindChild(string name)
        {
            foreach (var t in children)
                if (t.name == name) return t;
            return null;
        }
    }
}
