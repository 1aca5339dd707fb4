// Stands in for the Unity engine: GameObject (components, activation, lookups by name and tag).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        internal bool sceneContent;   // made by the Player in place of scene or prefab content (EngineHost)
        internal bool isAsset;        // a prefab placeholder from Resources: in no scene, never active in the hierarchy
        bool active = true;
        Transform transformComponent;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object gets a RectTransform as its transform, unlike Unity, where only UI
            // objects hold a RectTransform and others a plain Transform.
            transformComponent = new RectTransform();
            transformComponent.gameObject = this;
            this.components.Add(transformComponent);
            all.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => transformComponent;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// This gives the active scene whatever scene the object was made in, unlike Unity, which
        /// gives the scene the object belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && !isAsset && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            ActivationChanged(was);
        }

        // After a change that may activate or deactivate the object in the hierarchy (SetActive, SetParent).
        internal void ActivationChanged(bool was)
        {
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) RunAwakeAndEnableTree(); else RunDisableTree();
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject go in child.gameObject.Tree()) yield return go;
        }

        internal void RunAwakeAndEnableTree()
        {
            foreach (GameObject go in Tree().ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy) mb.AwakeAndEnable();
            }
        }

        internal void RunDisableTree()
        {
            foreach (GameObject go in Tree().ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.RunDisable(); }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform)) return transform;
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && !need.IsAbstract && GetComponentHere(need) == null) AddComponent(need);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.AwakeAndEnable();
            return c;
        }

        internal Component GetComponentHere(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        // On an object that stands for scene content, a component the scene would have held is made.
        Component MakeMissing(Type type)
        {
            if (!sceneContent || destroyed || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) return null;
            Component made = AddComponent(type);
            // The scene's image shows its art: a blank placeholder sprite stands for it.
            if (made is UI.Image image) image.sprite = Sprite.Blank();
            // The scene's audio source holds its clip: a blank one-second clip stands for it.
            if (made is AudioSource source) source.clip = AudioClip.Blank(name);
            return made;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        /// <summary>
        /// Where no live component of the type is here, an object marked as scene content gets a
        /// new one made and added, unlike Unity, which gives null.
        /// </summary>
        public Component GetComponent(Type type) => GetComponentHere(type) ?? MakeMissing(type);
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = (T)(object)GetComponentHere(typeof(T)); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        /// <summary>
        /// As with GetComponent, a miss on scene content makes the component on this object rather
        /// than giving null as Unity does; GetComponentInParent does the same.
        /// </summary>
        public Component GetComponentInChildren(Type type, bool includeInactive) => FirstIn(Tree(), type, includeInactive);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree().Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            Tree().Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.GetComponents(type)).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        IEnumerable<GameObject> Ancestry()
        {
            for (Transform t = transform; t != null; t = t.parent) yield return t.gameObject;
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => FirstIn(Ancestry(), type, includeInactive);
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) =>
            Ancestry().Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).ToArray();

        // The component on the first of these objects (the active ones, unless includeInactive) that holds one; on scene content, one is made.
        Component FirstIn(IEnumerable<GameObject> objects, Type type, bool includeInactive) =>
            objects.Where(go => includeInactive || go.activeInHierarchy).Select(go => go.GetComponentHere(type)).FirstOrDefault(c => c != null) ?? MakeMissing(type);

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        /// <summary>
        /// The options argument is ignored, so nothing is logged when no behaviour receives the
        /// message, unlike Unity, which logs an error under RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb) mb.CallMessage(methodName, value);
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (GameObject go in Tree().Where(g => g.activeInHierarchy).ToArray()) go.SendMessage(methodName, parameter, options);
        }

        // Lookups over the active objects; where the Player made the scene, a missing one is made.
        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            string[] parts = path.Split('/');
            foreach (GameObject go in all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--) { t = t.parent; match = t != null && t.name == parts[i]; }
                if (match && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            // An object of that name that is there but inactive is held by the scene: Find gives null, as in the engine.
            if (all.Any(go => !go.destroyed && go.name == parts[parts.Length - 1])) return null;
            // When no object of that name exists at all, a new root object is made and returned,
            // unlike Unity, which gives null.
            return EngineHost.MakeMissingRoot(parts[parts.Length - 1], null);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// When no active object has the tag, one is made and returned, unlike Unity, which gives
        /// null.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            all.FirstOrDefault(go => !go.destroyed && go.activeInHierarchy && go.tag == tag) ?? EngineHost.MakeMissingRoot(tag, tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            all.Where(go => !go.destroyed && go.activeInHierarchy && go.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            GameObject[] tree = Tree().ToArray();
            RunDisableTree();
            foreach (GameObject go in tree.Reverse())
            {
                foreach (Component c in go.components.ToArray()) { if (c is Transform) c.destroyed = true; else c.DestroyNow(); }
                go.destroyed = true;
                all.Remove(go);
            }
            transform.SetParentRaw(null);
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map, Transform parent)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject clone = CloneObjects(map, pairs, parent);
            foreach (var (from, to) in pairs) ComponentCopier.CopyFields(from, to, map);
            return clone;
        }

        GameObject CloneObjects(Dictionary<Object, Object> map, List<(Component, Component)> pairs, Transform parent)
        {
            var clone = new GameObject(name) { tag = tag, layer = layer, sceneContent = sceneContent, active = false };
            map[this] = clone;
            foreach (Component c in components)
            {
                if (c.destroyed) continue;
                Component copy;
                if (c is Transform) copy = clone.transform;
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.gameObject = clone;
                    clone.components.Add(copy);
                }
                copy.name = name;
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.CloneObjects(map, pairs, clone.transform);
            // Put in place once copied, as the engine copies the original as it was (the parent may lie inside it).
            clone.transform.SetParent(parent, false);
            clone.active = active;
            return clone;
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    // Copies the serialized fields of a component to its clone, pointing references inside the cloned tree at the clones.
    static class ComponentCopier
    {
        public static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engineType) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (t == typeof(Transform) || t == typeof(RectTransform))
                    {
                        if (f.Name == "children" || f.Name == "parentTransform") continue;
                    }
                    f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
                }
            }
        }

        // Serializable classes are copied as the engine copies them (to a depth of 10); objects outside the cloned tree stay shared.
        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case object plain when depth < 10 && plain.GetType().IsClass && plain.GetType().IsSerializable && !(plain is Object) && !(plain.GetType().Namespace ?? "").StartsWith("System")
                    && !(plain is Delegate) && !(plain is IList) && !(plain is Events.UnityEventBase) && plain.GetType().GetConstructor(Type.EmptyTypes) != null:
                    {
                        object copy = Activator.CreateInstance(plain.GetType());
                        foreach (FieldInfo f in plain.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                            if (!f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                                f.SetValue(copy, CopyValue(f.GetValue(plain), map, depth + 1));
                        return copy;
                    }
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                // A UnityEvent is replaced by a fresh empty one, so listeners set up on the
                // original are not carried over, unlike Unity, which copies an event's persistent
                // listeners.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    {
                        Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                        return copy;
                    }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
                        return copy;
                    }
                default: return value;
            }
        }
    }
}
