/*
 * Serializable reference to a parameter, either by database name or by machine slot index.
 * ToString shows the name, or the slot with an "MP: " prefix, using the selected AI's name for
 * that slot when one is available.
 */
using System;
using GGECS.Parameters;
using UnityEngine.Serialization;

namespace BRANETEC
{
    [Serializable]
    public class ParameterDesc
    {
        [FormerlySerializedAs("isEntityParameter")]
        public bool             isDatabaseParameter = true;
        public string           parameterName       = "";

        public ECSParameterKeyType parameterKeyType;
        public int              machineIndex       = 0;

        public override string ToString()
        {
            if (isDatabaseParameter)
                return parameterName;

            var selectedAI = AIUtil.GetSelectedAI();
            if (selectedAI != null)
                return "MP: " + selectedAI.GetParameterName(machineIndex);

            return $"MP: {machineIndex}";
        }
    }
}
