// UnityEngine (plain stand-in for the engine): objects, components, coroutines and Random.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Unity's operator is also false for a destroyed object; this one only checks for null.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return obj is not null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        // The engine runs each step of a coroutine in a later frame; this stand-in runs them all now.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = [];

        public GameObject(string name)
        {
            this.name = name;
        }

        public Component AddComponent(System.Type type)
        {
            var component = (Component)System.Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            // Only Awake runs here; Unity also calls OnEnable and later Start.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = _components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive)
        {
            return System.Random.Shared.Next(minInclusive, maxExclusive);
        }
    }
}
