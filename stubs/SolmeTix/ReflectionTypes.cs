// Stand-in for the SolmeTix framework's trimming support: records the types reached by reflection.
using System;
using System.Collections.Generic;

namespace SolmeTix.Trimming
{
    public static class ReflectionTypes
    {
        private static readonly HashSet<Type> RegisteredTypes = new HashSet<Type>();

        public static IReadOnlyCollection<Type> Types => RegisteredTypes;

        public static void Register(Type type) => RegisteredTypes.Add(type);
    }
}
