/*
 * Shared ECS component holding one integer variant id, marked with a database string key.
 */
using GGECS;
using GGUtil;
using System;
using UnityEngine;

[Serializable]
public struct AIVariantSharedComp : IECSSharedComponent
{
    [DatabaseString("variantId")]
    public int variantId;
}
