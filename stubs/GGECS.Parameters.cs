// Stand-in for the in-house ECS framework's parameters (GGECS.Parameters): a registry of parameter
// names, 32-bit parameter values, their comparison, and the system through which the host sets
// values that the next update publishes to jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using GGECS.Systems;
using Sirenix.OdinInspector;

namespace GGECS.Parameters
{
    public enum ECSParameterValueType
    {
        Int,
        Float,
        Bool,
        Trigger,
        Random0To1,
        BitArray,
        State,
    }

    public enum ECSParameterKeyType
    {
        None,
        Global,
        GlobalCompound,
        EntityCompound,
        Query,
        QueryPerLocks,
        ComponentSecondaryIdOnly,
        SharedComponentSecondaryIdOnly,
    }

    public enum ECSCompareType
    {
        Equal,
        NotEqual,
        Greater,
        GreaterEqual,
        Less,
        LessEqual,
    }

    public struct ECSParameterId : IEquatable<ECSParameterId>
    {
        public int id;

        public bool Equals(ECSParameterId other) => id == other.id;
        public override bool Equals(object obj) => obj is ECSParameterId other && Equals(other);
        public override int GetHashCode() => id;
    }

    /// <summary>
    /// One 32-bit value: an int, a float's bits, or 0/1 for a bool.
    /// </summary>
    public struct ECSParameter
    {
        public int paramValue;

        public void SetInt(int value) => paramValue = value;
        public void SetFloat(float value) => paramValue = BitConverter.SingleToInt32Bits(value);
        public void SetBool(bool value) => paramValue = value ? 1 : 0;

        public int AsInt() => paramValue;
        public float AsFloat() => BitConverter.Int32BitsToSingle(paramValue);
        public bool AsBool() => paramValue != 0;
    }

    public struct ECSParameterData
    {
        public ECSParameter parameter;
        public ECSParameterValueType parameterValueType;
    }

    /// <summary>
    /// The process-wide registry of parameter names; unknown names answer false or None.
    /// </summary>
    public static class ECSParameterIdDatabase
    {
        private class Entry
        {
            public string name;
            public ECSParameterId id;
            public ECSParameterValueType valueType;
            public ECSParameterKeyType keyType;
            public Type enumType;
        }

        private static readonly List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// Host call: registers a name, or returns the id it already has.
        /// </summary>
        public static ECSParameterId Register(string name, ECSParameterValueType valueType, ECSParameterKeyType keyType, Type enumType = null)
        {
            Entry entry = Find(name);
            if (entry == null)
            {
                entry = new Entry { name = name, id = new ECSParameterId { id = _entries.Count + 1 }, valueType = valueType, keyType = keyType, enumType = enumType };
                _entries.Add(entry);
            }

            return entry.id;
        }

        private static Entry Find(string name) => _entries.Find(e => e.name == name);

        internal static ECSParameterValueType GetParameterValueType(ECSParameterId id) => _entries[id.id - 1].valueType;

        public static Type[] VALID_ENUM_TYPES => _entries.Where(e => e.enumType != null).Select(e => e.enumType).Distinct().ToArray();

        public static IEnumerable<string> GetParameters() => _entries.Select(e => e.name).ToList();

        public static bool DoesParameterExist(string name) => Find(name) != null;

        public static bool TryGetParameterId(string name, out ECSParameterId id)
        {
            Entry entry = Find(name);
            id = entry?.id ?? default;
            return entry != null;
        }

        public static ECSParameterValueType GetParameterValueType(string name) => Find(name)?.valueType ?? default;
        public static ECSParameterKeyType GetParameterKeyType(string name) => Find(name)?.keyType ?? ECSParameterKeyType.None;
        public static bool IsEnumParameter(string name) => Find(name)?.enumType != null;
        internal static Type GetEnumType(string name) => Find(name)?.enumType;
    }

    public static class ECSParameterUtil
    {
        /// <summary>
        /// Compares value with compareValue, as floats for Float and as ints otherwise.
        /// </summary>
        public static bool CompareCondition(ECSCompareType compareType, ECSParameterValueType valueType, int value, int compareValue)
        {
            int order = valueType == ECSParameterValueType.Float
                ? BitConverter.Int32BitsToSingle(value).CompareTo(BitConverter.Int32BitsToSingle(compareValue))
                : value.CompareTo(compareValue);

            switch (compareType)
            {
                case ECSCompareType.Equal:        return order == 0;
                case ECSCompareType.NotEqual:     return order != 0;
                case ECSCompareType.Greater:      return order > 0;
                case ECSCompareType.GreaterEqual: return order >= 0;
                case ECSCompareType.Less:         return order < 0;
                case ECSCompareType.LessEqual:    return order <= 0;
                default: throw new ArgumentOutOfRangeException(nameof(compareType));
            }
        }

        public static ValueDropdownList<int> GetEnumValues(string parameterName) => GetEnumValues(ECSParameterIdDatabase.GetEnumType(parameterName));

        public static ValueDropdownList<int> GetEnumValues(Type enumType)
        {
            var list = new ValueDropdownList<int>();
            if (enumType != null)
            {
                foreach (object value in Enum.GetValues(enumType))
                    list.Add(value.ToString(), Convert.ToInt32(value));
            }

            return list;
        }
    }

    /// <summary>
    /// The parameter values that ParameterSystem published on its last update.
    /// </summary>
    public struct ParameterDatabase
    {
        internal Dictionary<int, ECSParameter> global;
        internal Dictionary<(int, int), ECSParameter> globalCompound;
        internal Dictionary<(ECSEntity, int), ECSParameter> entity;

        private static bool TryGet<TKey>(Dictionary<TKey, ECSParameter> values, TKey key, ECSParameterId id, ref ECSParameterData data)
        {
            if (values == null || !values.TryGetValue(key, out ECSParameter parameter))
                return false;

            data.parameter          = parameter;
            data.parameterValueType = ECSParameterIdDatabase.GetParameterValueType(id);
            return true;
        }

        public bool TryGetGlobalParameterData(ECSParameterId id, ref ECSParameterData data) => TryGet(global, id.id, id, ref data);
        public bool TryGetGlobalCompoundParameterData(ECSParameterId id, int secondaryId, ref ECSParameterData data) => TryGet(globalCompound, (id.id, secondaryId), id, ref data);
        public bool TryGetEntityParameterData(ECSEntity entityKey, ECSParameterId id, ref ECSParameterData data) => TryGet(entity, (entityKey, id.id), id, ref data);
    }

    /// <summary>
    /// Takes the host's parameter values and publishes them on Update, so jobs see this frame's
    /// values through ParameterDatabase.
    /// </summary>
    public class ParameterSystem : ComponentSystem, IExternalDataSource<ParameterDatabase>
    {
        private readonly ParameterDatabase _pending = new ParameterDatabase
        {
            global         = new Dictionary<int, ECSParameter>(),
            globalCompound = new Dictionary<(int, int), ECSParameter>(),
            entity         = new Dictionary<(ECSEntity, int), ECSParameter>()
        };
        private ParameterDatabase _published;

        public void SetGlobalParameter(ECSParameterId id, ECSParameter value) => _pending.global[id.id] = value;
        public void SetGlobalCompoundParameter(ECSParameterId id, int secondaryId, ECSParameter value) => _pending.globalCompound[(id.id, secondaryId)] = value;
        public void SetEntityParameter(ECSEntity entity, ECSParameterId id, ECSParameter value) => _pending.entity[(entity, id.id)] = value;

        protected override void OnUpdate()
        {
            _published = new ParameterDatabase
            {
                global         = new Dictionary<int, ECSParameter>(_pending.global),
                globalCompound = new Dictionary<(int, int), ECSParameter>(_pending.globalCompound),
                entity         = new Dictionary<(ECSEntity, int), ECSParameter>(_pending.entity)
            };
        }

        ParameterDatabase IExternalDataSource<ParameterDatabase>.GetExternalData() => _published;
    }
}
