/*
 * Base asset for AI machines: it holds eight typed parameter slots and turns authored state assets
 * into runtime descriptions. GetDesc resolves the asset's registry id, then hands it to the
 * subclass's BuildDesc, guarded by a flag that rejects re-entry while a build runs. Subclasses
 * call SetMachineParameters and GetStateDesc from BuildDesc. GetStateDesc reads each state's
 * parameter sets, components and optional child machine. It interprets each parameter set through
 * the slot helpers, which map indices 0 to 7 to the parameter fields.
 */
using System;
using System.ComponentModel;
using GGECS.Parameters;
using GGECS.Unity;
using GGUtil;
using Sirenix.OdinInspector;
using UnityEngine;
using System.Collections.Generic;

namespace BRANETEC.Unity
{
    public abstract class AIMachineObject : AIObject
    {
        [SerializeField] 
        internal List<string> watchedParameters = new List<string>();
        
        [SerializeField] 
        internal List<CommentObject> comments = new List<CommentObject>();
        
        /// <summary>
        /// When false, SetMachineParameters describes only slots 0 to 3. Slots 4 to 7 still exist
        /// and can still be read by index.
        /// </summary>
        [SerializeField] 
        internal bool additionalMachineParameters;
        
        /// <summary>
        /// Each slot starts as a non-time, non-enum Float named after its index.
        /// </summary>
        [Space, SerializeField]
        internal MachineObjectParameter parameter0 = new MachineObjectParameter("MachineParameter0");
        
        [Space, SerializeField]
        internal MachineObjectParameter parameter1 = new MachineObjectParameter("MachineParameter1");
        
        [Space, SerializeField]
        internal MachineObjectParameter parameter2 = new MachineObjectParameter("MachineParameter2");
        
        [Space, SerializeField]
        internal MachineObjectParameter parameter3 = new MachineObjectParameter("MachineParameter3");
        
        [Space, SerializeField]
        internal MachineObjectParameter parameter4 = new MachineObjectParameter("MachineParameter4");
        
        [Space, SerializeField]
        internal MachineObjectParameter parameter5 = new MachineObjectParameter("MachineParameter5");
        
        [Space, SerializeField]
        internal MachineObjectParameter parameter6 = new MachineObjectParameter("MachineParameter6");
        
        [Space, SerializeField]
        internal MachineObjectParameter parameter7 = new MachineObjectParameter("MachineParameter7");

        /// <summary>
        /// Not serialized, so the flag is never saved with the asset; it marks a build in progress
        /// so that a nested GetDesc call on the same asset throws.
        /// </summary>
        [NonSerialized] 
        private bool _isBuildingDesc;

        /// <summary>
        /// FSMObject reports true when it has an exit node assigned.
        /// </summary>
        internal abstract bool hasExitState { get; }
        
        /// <summary>
        /// Receives the machine's registry id; the public GetDesc overloads call it only while the
        /// re-entry flag is set.
        /// </summary>
        protected abstract MachineDesc BuildDesc(int id);
        
        public MachineDesc GetDesc()
        {
            // The check sits outside the try, so the throw leaves the outer build's flag set until
            // that build's own finally clears it.
            if (_isBuildingDesc)
            {
                throw new InvalidOperationException($"Infinite AI loop detected! ({this.name})");
            }

            // The finally clears the flag on every exit from the try: a successful build, an
            // exception from BuildDesc, or the not-registered null return.
            try
            {
                if (Assets<AIObject>.TryGet(this, out var handle))
                {
                    _isBuildingDesc = true;
                    return this.BuildDesc(handle.id);
                }

                Debug.LogError($"AI Machine isn't in Assets! Add to addressables! ({this.name})", this);
                return null;
            }
            finally
            {
                _isBuildingDesc = false;
            }
        }

        /// <summary>
        /// Builds with a caller-supplied id and skips the registry lookup, so it works even for an
        /// asset that is not registered.
        /// </summary>
        public MachineDesc GetDesc(int id)
        {
            if (_isBuildingDesc)
            {
                throw new InvalidOperationException($"Infinite AI loop detected! ({this.name})");
            }
            try
            { 
                _isBuildingDesc = true;
                return this.BuildDesc(id);
            }
            finally
            {
                _isBuildingDesc = false;
            }
        }

        /// <summary>
        /// Returns null and logs when the state is not registered. Otherwise the StateDesc takes
        /// the state's registry id and collects parameter sets, components and the child machine.
        /// </summary>
        protected StateDesc GetStateDesc(StateObjectBase state)
        {
            if (Assets<StateObjectBase>.TryGet(state, out var handle))
            {
                var sDesc = new StateDesc(handle.id);

                // Each set is interpreted through this machine's slot at param.index. An index
                // outside 0 to 7 throws IndexOutOfRangeException from GetParameterByIndex.
                foreach (StateObjectParamSet param in state.paramSets)
                {
                    // Time slots get a frame parameter set, and the set's stored values are
                    // ignored.
                    if (IsFrameParameter(param.index))
                    {
                        sDesc.AddFrameParameterSet(param.index);
                        continue;
                    }
                    switch (GetParameterValueType(param.index))
                    {
                        case ECSParameterValueType.Int:
                            // The order decides precedence: enum, then randomize, then increment,
                            // then plain. For example, a non-enum int with both randomizeOnEntry
                            // and incrementBy set becomes a random set with intValue.
                            if (IsEnumParameter(param.index))
                            {
                                sDesc.AddIntegerParameterSet(param.index, param.intEnumValue);
                            }
                            else if (param.randomizeOnEntry)
                            {
                                sDesc.AddRandomIntegerParameterSet(param.index, param.intValue);
                            }
                            else if (param.incrementBy)
                            {
                                sDesc.AddIncrementIntegerParameterSet(param.index, param.intValue);
                            }
                            else
                            {
                                sDesc.AddIntegerParameterSet(param.index, param.intValue);
                            }
                            break;
                        case ECSParameterValueType.Float:
                            // A randomized float passes no value; floatValue is used only for a
                            // fixed set.
                            if (param.randomizeOnEntry)
                            {
                                sDesc.AddRandomFloatParameterSet(param.index);
                            }
                            else
                            {
                                sDesc.AddFloatParameterSet(param.index, param.floatValue);
                            }
                            break;
                        case ECSParameterValueType.Bool:
                            sDesc.AddBoolParameterSet(param.index, param.boolValue);
                            break;
                        // Any other value type, such as State, throws.
                        default:
                            throw new InvalidEnumArgumentException();
                    }
                }

                // Null component entries are skipped. The warning names this machine, not the
                // state.
                foreach (var comp in state.comps)
                {
                    if (comp != null)
                    {
                        comp.AddCompDesc(sDesc);
                    }
                    else
                    {
                        Debug.LogWarning($"Missing State Component found on: {this.name}");
                    }
                }

                // The child is referenced by id only, and its own description is not built here.
                var childMachineObject = state.childMachine;
                if (childMachineObject != null)
                {
                    if (Assets<AIObject>.TryGet(childMachineObject, out var childHandle))
                    {
                        // Anything that is not an FSMObject is treated as a utility machine.
                        if (childMachineObject is FSMObject)
                        {
                            sDesc.AddChildMachine(new FSMId(childHandle.id));
                        }
                        else
                        {
                            sDesc.AddChildMachine(new UtilityId(childHandle.id));
                        }
                        
                        // Child sets are typed by the child machine's slots, not this machine's.
                        // incrementBy is not consulted for them.
                        foreach (var childParam in state.childParameterSets)
                        {
                            if (childMachineObject.IsFrameParameter(childParam.index))
                            {
                                sDesc.AddChildMachineFrameParameterSet(childParam.index);
                                continue;
                            }
                            switch (childMachineObject.GetParameterValueType(childParam.index))
                            {
                                case ECSParameterValueType.Int:
                                    if (childMachineObject.IsEnumParameter(childParam.index))
                                    {
                                        sDesc.AddChildMachineIntegerParameterSet(childParam.index, childParam.intEnumValue);
                                    }
                                    else if (childParam.randomizeOnEntry)
                                    {
                                        sDesc.AddChildMachineRandomIntegerParameterSet(childParam.index, childParam.intValue);
                                    }
                                    else
                                    {
                                        sDesc.AddChildMachineIntegerParameterSet(childParam.index, childParam.intValue);
                                    }
                                    break;
                                case ECSParameterValueType.Float:
                                    if (childParam.randomizeOnEntry)
                                    {
                                        sDesc.AddChildMachineRandomFloatParameterSet(childParam.index);
                                    }
                                    else
                                    {
                                        sDesc.AddChildMachineFloatParameterSet(childParam.index, childParam.floatValue);
                                    }
                                    break;
                                case ECSParameterValueType.Bool:
                                    sDesc.AddChildMachineBoolParameterSet(childParam.index, childParam.boolValue);
                                    break;
                                default:
                                    throw new InvalidEnumArgumentException();
                            }
                        }
                    }
                    else
                    {
                        // An unregistered child only logs. The state description is still returned
                        // without a child machine.
                        Debug.LogError($"Child AI Machine not in Assets! ({childMachineObject.name})", childMachineObject);
                    }
                }

                return sDesc;
            }

            Debug.LogError($"State is missing from Assets! Add to addressables! ({state.name})", state);
            return null;
        }

        /// <summary>
        /// Slots are always described in index order 0 to 3. Slots 4 to 7 follow only when
        /// additionalMachineParameters is set.
        /// </summary>
        private protected void SetMachineParameters(MachineDesc desc)
        {
            SetMachineParameter(desc, parameter0, 0);
            SetMachineParameter(desc, parameter1, 1);
            SetMachineParameter(desc, parameter2, 2);
            SetMachineParameter(desc, parameter3, 3);

            if (additionalMachineParameters)
            {
                SetMachineParameter(desc, parameter4, 4);
                SetMachineParameter(desc, parameter5, 5);
                SetMachineParameter(desc, parameter6, 6);
                SetMachineParameter(desc, parameter7, 7); 
            }
        }

        private protected void SetMachineParameter(MachineDesc desc, MachineObjectParameter parameter, int index)
        {
            // A time slot is registered as a frame parameter, and its stored value type is not
            // passed on.
            if (parameter.isTimeParameter)
            {
                desc.SetFrameParameter(index);
                return;
            }

            desc.SetParameterValueType(index, parameter.GetParameterValueType());
        }

        /// <summary>
        /// Any index outside 0 to 7 throws, which every slot helper below inherits.
        /// </summary>
        internal MachineObjectParameter GetParameterByIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return parameter0;
                case 1:
                    return parameter1;
                case 2:
                    return parameter2;
                case 3:
                    return parameter3;
                case 4:
                    return parameter4;
                case 5:
                    return parameter5;
                case 6:
                    return parameter6;
                case 7:
                    return parameter7;
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        internal bool IsFrameParameter(int index)
        {
            return GetParameterByIndex(index).isTimeParameter;
        }

        internal ECSParameterValueType GetParameterValueType(int index)
        {
            return GetParameterByIndex(index).GetParameterValueType();
        }

        internal string GetParameterName(int index)
        {
            return GetParameterByIndex(index).parameterName;
        }

        internal bool IsEnumParameter(int index)
        {
            var param = GetParameterByIndex(index);
            // All three conditions must hold. For example, a slot with isEnum still set after its
            // type changed to Float is not treated as an enum.
            return param.isEnum && param.parameterType == ECSParameterValueType.Int && !param.isTimeParameter;
        }

        internal Type GetEnumType(int index)
        {
            // The stored string is an assembly-qualified name from GetEnumDropDownList.
            // Type.GetType returns null when that name no longer resolves.
            return Type.GetType(GetParameterByIndex(index).enumType);
        }
    }

    [Serializable]
    internal struct MachineObjectParameter
    {
        public string parameterName;
        public bool isTimeParameter;
        public ECSParameterValueType parameterType;
        public bool isEnum;
        public string enumType;

        /// <summary>
        /// The defaults match the slot field initialisers: Float, not time-based, not an enum.
        /// </summary>
        public MachineObjectParameter(string name)
        {
            parameterName = name;
            parameterType = ECSParameterValueType.Float;
            isTimeParameter = false;
            isEnum = false;
            enumType = "";
        }

        public ECSParameterValueType GetParameterValueType()
        {
            // A time parameter reports Int whatever parameterType holds, which keeps the value
            // type consistent with a frame count.
            if (isTimeParameter)
            {
                return ECSParameterValueType.Int;
            }

            return parameterType;
        }

        private IEnumerable<ECSParameterValueType> GetParameterTypes()
        {
            // Only Float, Bool and Int are listed; State is not among them.
            List<ECSParameterValueType> valueTypes =
                new List<ECSParameterValueType> {ECSParameterValueType.Float, ECSParameterValueType.Bool, ECSParameterValueType.Int};
            return valueTypes;
        }

        private bool ShowParameterType()
        {
            return !isTimeParameter;
        }

        /// <summary>
        /// The enum option applies only to non-time Int slots, matching the checks in
        /// IsEnumParameter.
        /// </summary>
        private bool ShowIsEnum()
        {
            return !isTimeParameter && parameterType == ECSParameterValueType.Int;
        }

        private bool ShowEnumType()
        {
            return ShowIsEnum() && isEnum;
        }

        private ValueDropdownList<string> GetEnumDropDownList()
        {
            var list = new ValueDropdownList<string>();
            for (var i = 0; i < ECSParameterIdDatabase.VALID_ENUM_TYPES.Length; i++)
            {
                // The label is the short type Name, while the stored value is the
                // AssemblyQualifiedName that GetEnumType passes to Type.GetType.
                list.Add(ECSParameterIdDatabase.VALID_ENUM_TYPES[i].Name, ECSParameterIdDatabase.VALID_ENUM_TYPES[i].AssemblyQualifiedName);
            }

            return list;
        }
    }
}
