/*
 * A lazily created shared registry that holds one instance per type, made with new T() on the
 * first Get for that type.
 */
using System;
using System.Collections.Generic;

namespace Startup {
    public class TypeRegistry
    {
        private static TypeRegistry sInstance;
        private Dictionary<Type, object> mInstances = new Dictionary<Type, object>();

        public TypeRegistry() {}

        public static TypeRegistry Instance() {
            return sInstance ?? (sInstance = new TypeRegistry());
        }

        public T Get<T>() where T : class, new() {
            object existing;
            T instance;
            if (!mInstances.TryGetValue(typeof(T), out existing)) {
                instance = new T();
                mInstances.Add(typeof(T), instance);
                return instance;
            }
            // Entries are only added under their own type, so this cast should find a T; the
            // assert checks that.
            instance = existing as T;
            Core.Logger.Assert(instance != null);
            return instance;
        }
    }
}
