/*
 * Defines the four limbs as fixed shared instances, each mapping its location to the matching
 * array in Joint.Groups. The private constructor keeps these four as the only Limb objects, which
 * makes them stable dictionary keys and the fixed search order for Parse.
 */
using System;
using System.Collections.Generic;

namespace AldeTro.Models.Vetting
{
    public sealed class Limb : JointOrLimb
    {
        public static readonly Limb
            RightFore = new Limb("RightFore", JointLocation.RightFore),
            LeftFore = new Limb("LeftFore", JointLocation.LeftFore),
            RightRear = new Limb("RightRear", JointLocation.RightRear),
            LeftRear = new Limb("LeftRear", JointLocation.LeftRear);

        public IReadOnlyList<Joint> Joints
        {
            get
            {
                // Returns the shared Groups array itself typed as a read-only list, so every call
                // yields the same four joints in the same order.
                switch (Location)
                {
                    case JointLocation.RightFore: return Joint.Groups.RightFore;
                    case JointLocation.LeftFore: return Joint.Groups.LeftFore;
                    case JointLocation.RightRear: return Joint.Groups.RightRear;
                    case JointLocation.LeftRear: return Joint.Groups.LeftRear;
                    default: throw new InvalidOperationException();
                }
            }
        }

        private Limb(string key, JointLocation location) : base(key, location) { }
    }
}
