/*
 * Holds an AI's working parameter set, with types and values side by side so one index addresses
 * both. CombineParameters copies the machine's own parameters and then the additional ones into
 * the combined array. The AI reads and writes that array through an AIParameterId or a raw index,
 * and WriteBackParameters copies both ranges back using the same offset. The getters that take an
 * AIParameterId expect a machine id, and its GetMachineParameterIndex gives the array index.
 */
using GGUtil.Misc;
using GGECS.Parameters;

namespace BRANETEC
{
    internal struct MachineParameters
    {
        public MachineParameterTypes types;
        public MachineParameterValues parameters;

        public unsafe void CombineParameters(AIControlledMachine machine, ValueTypeArray4<ECSParameter> additionalParameters)
        {
            for (int i = 0; i < machine.parameters.Length; i++)
            {
                parameters.parameters[i] = machine.parameters[i];
            }

            for (int i = 0; i < additionalParameters.Length; i++)
            {
                // Additional parameters start right after the machine's own; with 4 machine slots,
                // additional slot 0 lands at index 4.
                parameters.parameters[machine.parameters.Length + i] = additionalParameters[i];
            }
        }

        public MachineParameterType GetMachineParameterType(AIParameterId aiParamId)
        {
            return types.types[aiParamId.GetMachineParameterIndex()];
        }

        public ECSParameter GetECSParameter(AIParameterId aiParamId)
        {
            return parameters.parameters[aiParamId.GetMachineParameterIndex()];
        }

        /// <summary>
        /// Pairs the stored value with its declared value type so callers can interpret the raw
        /// parameter.
        /// </summary>
        public ECSParameterData GetECSParameterData(AIParameterId aiParamId)
        {
            return new()
            {
                parameter = GetECSParameter(aiParamId),
                parameterValueType = GetMachineParameterType(aiParamId).parameterValueType
            };
        }

        public ECSParameter GetParameter(int index)
        {
            return parameters.parameters[index];
        }

        public void SetParameter(int index, ECSParameter parameter)
        {
            parameters.parameters[index] = parameter;
        }

        public void SetDefaultParameters()
        {
            int len = types.types.Length;
            for(int i = 0; i < len; i++)
            {
                // Frame parameters start at frame -1000000. Before being written they give an
                // elapsed time of (aiFrame + 1000000) * deltaTime, such as 20000 at frame 0 with
                // deltaTime 0.02. Other slots reset to default.
                if(types.types[i].aiParameterType == AIParameterType.Frame)
                {
                    ECSParameter param = default;
                    param.SetInt(-1000000);

                    parameters.parameters[i] = param;
                }
                else
                {
                    parameters.parameters[i] = default;
                }
            }
        }

        /// <summary>
        /// Mirrors CombineParameters: indices below machine.parameters.Length go back to the
        /// machine, and the rest go to additionalParameters in order.
        /// </summary>
        public unsafe void WriteBackParameters(ref AIControlledMachine machine, ref ValueTypeArray4<ECSParameter> additionalParameters)
        {
            for (int i = 0; i < machine.parameters.Length; i++)
            {
                machine.parameters[i] = parameters.parameters[i];
            }

            for (int i = 0; i < additionalParameters.Length; i++)
            {
                additionalParameters[i] = parameters.parameters[machine.parameters.Length + i];
            }
        }
    }
}
