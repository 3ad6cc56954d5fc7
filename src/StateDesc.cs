using System;
using System.Collections.Generic;
using GGUtil;
using UnityEngine;
using System.Diagnostics;
using GGECS.Parameters;

namespace BRANETEC
{
    public class StateDesc
    {
        #region Fields

        internal AIStateId               id                  = default;
        internal bool                    isExitState         = false;
        internal FSMId                   childFSMId          = default;
        internal UtilityId               childUtilityId      = default;
        public float                     stickyScore         = 0.0f;

        #endregion

        #region Properties

        internal bool hasChild => childFSMId.isValid || childUtilityId.isValid;

        #endregion

        internal List<MachineParamSetDesc> childParameterSets = new List<MachineParamSetDesc>();
        internal List<AIStateCompWrapper>  comps              = new List<AIStateCompWrapper>();
        internal List<MachineParamSetDesc> parameterSets      = new List<MachineParamSetDesc>();
        internal List<FSMDescTransition>   transitions        = new List<FSMDescTransition>();

        public StateDesc(int id)
        {
            this.id = new AIStateId(id);
        }

        private StateDesc() {}

        public static StateDesc GetExitState()
        {
            return new StateDesc
            {
                isExitState = true
            };
        }

        internal void AddChildMachine(FSMId fsmId)
        {
            this.childFSMId     = fsmId;
            this.childUtilityId = UtilityId.invalid;
        }

        internal void AddChildMachine(UtilityId utilityId)
        {
            this.childFSMId     = FSMId.invalid;
            this.childUtilityId = utilityId;
        }

        public void AddChildMachine(MachineDesc childMachineDesc)
        {
            if (childMachineDesc is FSMDesc f)
            {
                this.childFSMId     = f.id;
                this.childUtilityId = UtilityId.invalid;
            }
            else if (childMachineDesc is UtilityDesc u)
            {
                this.childFSMId     = FSMId.invalid;
                this.childUtilityId = u.id;
            }
            else
            {
                this.childFSMId     = FSMId.invalid;
                this.childUtilityId = UtilityId.invalid;
            }
        }

        public void AddChildMachineIntegerParameterSet(int parameterIndex, int value)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyChildParameterIndex(parameterIndex);
            VerifyChildParameterCount();
#endif
            childParameterSets.Add(GetIntegerParameterSetDesc(parameterIndex, SpecialParameterSet.None, value));
        }

        public void AddChildMachineRandomIntegerParameterSet(int parameterIndex, int value)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyChildParameterIndex(parameterIndex);
            VerifyChildParameterCount();
#endif
            childParameterSets.Add(GetIntegerParameterSetDesc(parameterIndex, SpecialParameterSet.Random, value));
        }

        public void AddChildMachineFloatParameterSet(int parameterIndex, float value)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyChildParameterIndex(parameterIndex);
            VerifyChildParameterCount();
#endif
            childParameterSets.Add(GetFloatParameterSetDesc(parameterIndex, SpecialParameterSet.None, value));
        }

        public void AddChildMachineRandomFloatParameterSet(int parameterIndex)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyChildParameterIndex(parameterIndex);
            VerifyChildParameterCount();
#endif
            childParameterSets.Add(GetFloatParameterSetDesc(parameterIndex, SpecialParameterSet.Random, 0.0f));
        }

        public void AddChildMachineBoolParameterSet(int parameterIndex, bool value)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyChildParameterIndex(parameterIndex);
            VerifyChildParameterCount();
#endif
            childParameterSets.Add(GetBoolParameterSetDesc(parameterIndex, value));
        }

        public void AddChildMachineFrameParameterSet(int parameterIndex)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyChildParameterIndex(parameterIndex);
            VerifyChildParameterCount();
#endif
            childParameterSets.Add(GetFrameParameterSetDesc(parameterIndex));
        }

        public void AddStateComponent<T>(T comp) where T : struct, IAIStateComp
        {
            comps.Add(new AIStateCompWrapper<T>(comp));
        }

        public void AddCompletableStateComponent<T>(T comp) where T : struct, IAICompletableStateComp
        {
            comps.Add(new AICompletableStateCompWrapper<T>(comp));
        }

        public void AddIntegerParameterSet(int parameterIndex, int value)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyParameterIndex(parameterIndex);
            VerifyParameterCount();
#endif
            parameterSets.Add(GetIntegerParameterSetDesc(parameterIndex, SpecialParameterSet.None, value));
        }

        public void AddRandomIntegerParameterSet(int parameterIndex, int value)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyParameterIndex(parameterIndex);
            VerifyParameterCount();
#endif
            parameterSets.Add(GetIntegerParameterSetDesc(parameterIndex, SpecialParameterSet.Random, value));
        }

        public void AddIncrementIntegerParameterSet(int parameterIndex, int value)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyParameterIndex(parameterIndex);
            VerifyParameterCount();
#endif
            parameterSets.Add(GetIntegerParameterSetDesc(parameterIndex, SpecialParameterSet.Increment, value));
        }

        public void AddFloatParameterSet(int parameterIndex, float value)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyParameterIndex(parameterIndex);
            VerifyParameterCount();
#endif
            parameterSets.Add(GetFloatParameterSetDesc(parameterIndex, SpecialParameterSet.None, value));
        }

        public void AddRandomFloatParameterSet(int parameterIndex)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyParameterIndex(parameterIndex);
            VerifyParameterCount();
#endif
            parameterSets.Add(GetFloatParameterSetDesc(parameterIndex, SpecialParameterSet.Random, 0.0f));
        }

        public void AddBoolParameterSet(int parameterIndex, bool value)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyParameterIndex(parameterIndex);
            VerifyParameterCount();
#endif
            parameterSets.Add(GetBoolParameterSetDesc(parameterIndex, value));
        }

        public void AddFrameParameterSet(int parameterIndex)
        {
#if ENABLE_GG_SAFETY_CHKS
            VerifyParameterIndex(parameterIndex);
            VerifyParameterCount();
#endif
            parameterSets.Add(GetFrameParameterSetDesc(parameterIndex));
        }

        #region Private

        private MachineParamSetDesc GetIntegerParameterSetDesc(int parameterIndex, SpecialParameterSet specialSet, int value)
        {
            MachineParameterSet set = default;
            set.index = (byte)parameterIndex;
            set.parameter.SetInt(value);
            set.specialSet = specialSet;

            return new MachineParamSetDesc
            {
                set = set,
                aiParameterType      = AIParameterType.Parameter,
                parameterValueType   = ECSParameterValueType.Int
            };
        }

        private MachineParamSetDesc GetFrameParameterSetDesc(int parameterIndex)
        {
            MachineParameterSet set = default;
            set.index = (byte)parameterIndex;

            return new MachineParamSetDesc
            {
                set = set,
                aiParameterType      = AIParameterType.Frame
            };
        }

        private MachineParamSetDesc GetFloatParameterSetDesc(int parameterIndex, SpecialParameterSet specialSet, float value)
        {
            MachineParameterSet set = default;
            set.index = (byte)parameterIndex;
            set.parameter.SetFloat(value);
            set.specialSet = specialSet;

            return new MachineParamSetDesc
            {
                set = set,
                aiParameterType      = AIParameterType.Parameter,
                parameterValueType   = ECSParameterValueType.Float
            };
        }

        private MachineParamSetDesc GetBoolParameterSetDesc(int parameterIndex, bool value)
        {
            MachineParameterSet set = default;
            set.index = (byte)parameterIndex;
            set.parameter.SetBool(value);

            return new MachineParamSetDesc
            {
                set = set,
                aiParameterType      = AIParameterType.Parameter,
                parameterValueType   = ECSParameterValueType.Bool
            };
        }

        [Conditional("ENABLE_GG_SAFETY_CHKS")]
        void VerifyParameterCount()
        {
            if (parameterSets.Count >= AIManagerDefines.maxParameters)
            {
                throw new InvalidOperationException($"Only a max of {AIManagerDefines.maxParameters} parameter is allowed!");
            }
        }

        [Conditional("ENABLE_GG_SAFETY_CHKS")]
        void VerifyParameterIndex(int parameterIndex)
        {
            if (parameterIndex < 0 || parameterIndex >= AIManagerDefines.maxParameters)
            {
                throw new IndexOutOfRangeException();
            }

            for (int i = 0; i < parameterSets.Count; i++)
            {
                if (parameterSets[i].set.index == parameterIndex)
                {
                    throw new InvalidOperationException($"Index {parameterIndex} already used in a parameter!");
                }
            }
        }

        [Conditional("ENABLE_GG_SAFETY_CHKS")]
        internal void VerifyParameterTypes(MachineParameterType[] types)
        {
            for (int i = 0; i < parameterSets.Count; i++)
            {
                var parameterSet = parameterSets[i];

                if (parameterSet.aiParameterType != types[parameterSet.set.index].aiParameterType)
                {
                    throw new InvalidOperationException($"State parameter set type does not match machine parameter type!");
                }
            }
        }

        [Conditional("ENABLE_GG_SAFETY_CHKS")]
        void VerifyChildParameterCount()
        {
            if (childParameterSets.Count >= AIManagerDefines.maxParameters)
            {
                throw new InvalidOperationException($"Only a max of {AIManagerDefines.maxParameters} parameter is allowed!");
            }
        }

        [Conditional("ENABLE_GG_SAFETY_CHKS")]
        void VerifyChildParameterIndex(int parameterIndex)
        {
            if (parameterIndex < 0 || parameterIndex >= AIManagerDefines.maxParameters)
            {
                throw new IndexOutOfRangeException();
            }

            for (int i = 0; i < childParameterSets.Count; i++)
            {
                if (childParameterSets[i].set.index == parameterIndex)
                {
                    throw new InvalidOperationException($"Index {parameterIndex} already used in a parameter!");
                }
            }
        }
        #endregion
    }
}
