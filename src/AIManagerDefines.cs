/*
 * Declares the shared-component behaviour for AI variants, the cap of eight that sizes machine
 * parameter arrays, and an attribute that carries an ordering value.
 */
using System;
using BRANETEC;
using GGECS.Unity;

public class AIVariantComponent : ECSSerializedSharedComponentBehaviour<AIVariantSharedComp>
{
}

namespace BRANETEC
{
    public static class AIManagerDefines
    {
        public const int                    maxParameters     = 8;
    }
}

public class AIEnterExitSystemOrderAttribute : Attribute
{
    public int order;

    public AIEnterExitSystemOrderAttribute(int order = 0)
    {
        this.order = order;
    }
}
