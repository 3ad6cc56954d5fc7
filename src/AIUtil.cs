/*
 * Editor helpers that describe parameters for inspector dropdowns through a ParameterDesc, which
 * names either a database parameter by string or a machine parameter by index. Database lookups go
 * to ECSParameterIdDatabase and ECSParameterUtil. Machine lookups go to an AIMachineObject, either
 * the one GetSelectedAI returns or one the caller passes in. The single-argument methods fall back
 * or throw when no machine object is available, and the two-argument overloads use the given
 * object directly without a null check.
 */
using GGECS.Parameters;
using Sirenix.OdinInspector;
using GGECS.Unity;
using BRANETEC.Unity;

namespace BRANETEC
{
    internal static class AIUtil
    {
        internal static AIMachineObject GetSelectedAI()
        {
            return default;
        }

        /// <summary>
        /// Adds the machine entries first, only when a machine object is available: one for each
        /// index from 0 to AIGlobal.MACHINE_PARAMS_COUNT - 1, labelled with an "MP: " prefix. It
        /// then adds one entry for every database parameter, labelled with the parameter's own
        /// name.
        /// </summary>
        internal static ValueDropdownList<ParameterDesc> GetValueDropDownEntries()
        {
            ValueDropdownList<ParameterDesc> list = new();

            var ai = GetSelectedAI();
            if(ai != null)
            {
                for(int i = 0; i < AIGlobal.MACHINE_PARAMS_COUNT; i++)
                {
                    ParameterDesc desc = new();
                    desc.isDatabaseParameter = false;
                    desc.parameterKeyType = default;
                    desc.machineIndex = i;
                    list.Add($"MP: {ai.GetParameterName(i)}", desc);
                }
            }

            foreach (var param in ECSParameterIdDatabase.GetParameters())
            {
                ParameterDesc desc = new();
                desc.isDatabaseParameter = true;
                desc.parameterKeyType = ECSParameterIdDatabase.GetParameterKeyType(param);
                desc.parameterName = param;
                list.Add(param, desc);
            }

            return list;
        }

        /// <summary>
        /// A null description does not exist. A machine description counts as existing without its
        /// index being checked, and only a database description is looked up by name.
        /// </summary>
        internal static bool DoesParameterExist(ParameterDesc desc)
        {
            if(desc == null)
            {
                return false;
            }

            if (desc.isDatabaseParameter)
            {
                return ECSParameterIdDatabase.DoesParameterExist(desc.parameterName);
            }

            return true;
        }

        /// <summary>
        /// Only machine parameters can be Frame. Database parameters, and machine parameters with
        /// no machine object available, report Parameter.
        /// </summary>
        internal static AIParameterType GetAIParameterType(ParameterDesc desc)
        {
            if (!desc.isDatabaseParameter)
            {
                var ai = GetSelectedAI();
                if(ai != null)
                {
                    if(ai.IsFrameParameter(desc.machineIndex))
                    {
                        return AIParameterType.Frame;
                    }
                    else
                    {
                        return AIParameterType.Parameter;
                    }
                }
            }

            return AIParameterType.Parameter;
        }

        /// <summary>
        /// Throws InvalidOperationException for a machine parameter when no machine object is
        /// available.
        /// </summary>
        internal static ECSParameterValueType GetParameterValueType(ParameterDesc desc)
        {
            if (desc.isDatabaseParameter)
            {
                return ECSParameterIdDatabase.GetParameterValueType(desc.parameterName);
            }
            else
            {
                var ai = GetSelectedAI();
                if(ai != null)
                {
                    return ai.GetParameterValueType(desc.machineIndex);
                }
            }

            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Dispatches the same way as GetParameterValueType and throws the same
        /// InvalidOperationException when there is no machine object.
        /// </summary>
        internal static bool IsEnumParameter(ParameterDesc desc)
        {
            if (desc.isDatabaseParameter)
            {
                return ECSParameterIdDatabase.IsEnumParameter(desc.parameterName);
            }
            else
            {
                var ai = GetSelectedAI();
                if (ai != null)
                {
                    return ai.IsEnumParameter(desc.machineIndex);
                }
            }

            throw new System.InvalidOperationException();
        }
        /// <summary>
        /// A database enum resolves by parameter name. A machine enum resolves through the enum
        /// type the machine object reports for that index, and both produce value dropdown entries.
        /// </summary>
        internal static ValueDropdownList<int> GetEnumValues(ParameterDesc desc)
        {
            if (desc.isDatabaseParameter)
            {
                return ECSParameterUtil.GetEnumValues(desc.parameterName);
            }
            else
            {
                var ai = GetSelectedAI();
                if (ai != null)
                {
                    return ECSParameterUtil.GetEnumValues(ai.GetEnumType(desc.machineIndex));
                }
            }

            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Follows the same rule as the single-argument overload but uses the caller's machine
        /// object, which must be non-null when desc is a machine parameter.
        /// </summary>
        internal static AIParameterType GetAIParameterType(ParameterDesc desc, AIMachineObject ai)
        {
            if (!desc.isDatabaseParameter)
            {
                if (ai.IsFrameParameter(desc.machineIndex))
                {
                    return AIParameterType.Frame;
                }
                else
                {
                    return AIParameterType.Parameter;
                }
            }

            return AIParameterType.Parameter;
        }

        /// <summary>
        /// Needs a non-null ai when desc is a machine parameter, because that branch calls ai
        /// directly.
        /// </summary>
        internal static ECSParameterValueType GetParameterType(ParameterDesc desc, AIMachineObject ai)
        {
            if (desc.isDatabaseParameter)
            {
                return ECSParameterIdDatabase.GetParameterValueType(desc.parameterName);
            }
            else
            {
                return ai.GetParameterValueType(desc.machineIndex);
            }
        }

        internal static bool IsEnumParameter(ParameterDesc desc, AIMachineObject ai)
        {
            if (desc.isDatabaseParameter)
            {
                return ECSParameterIdDatabase.IsEnumParameter(desc.parameterName);
            }
            else
            {
                return ai.IsEnumParameter(desc.machineIndex);
            }
        }
        internal static ValueDropdownList<int> GetEnumValues(ParameterDesc desc, AIMachineObject ai)
        {
            if (desc.isDatabaseParameter)
            {
                return ECSParameterUtil.GetEnumValues(desc.parameterName);
            }
            else
            {
                return ECSParameterUtil.GetEnumValues(ai.GetEnumType(desc.machineIndex));
            }
        }
    }
}
