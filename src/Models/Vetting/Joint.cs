/*
 * Defines the sixteen joints, four per limb, as shared instances built once in the static
 * constructor. Each joint carries a JointLocation, and Limb maps that location back to its Limb
 * object. Groups lists the four joints of each limb, and Limb.Joints returns them in that order.
 * The constructor is private, so every Joint object is one of these sixteen fields, and reference
 * and key comparisons agree.
 */
using System;

namespace AldeTro.Models.Vetting
{
    public sealed class Joint : JointOrLimb
    {
        public static readonly Joint
            RightCarpus, RightCannon, RightForeFetlock, RightForeHoof,
            LeftCarpus, LeftCannon, LeftForeFetlock, LeftForeHoof,
            RightStifle, RightHock, RightRearFetlock, RightRearHoof,
            LeftStifle, LeftHock, LeftRearFetlock, LeftRearHoof;

        static Joint()
        {
            // Keys must match the field names apart from case, because JointOrLimb.Parse finds a
            // joint only by comparing its Key. The base constructor throws if a key is empty or
            // holds a space.
            RightCarpus = new Joint("RightCarpus", JointLocation.RightFore);
            RightCannon = new Joint("RightCannon", JointLocation.RightFore);
            RightForeFetlock = new Joint("RightForeFetlock", JointLocation.RightFore);
            RightForeHoof = new Joint("RightForeHoof", JointLocation.RightFore);

            LeftCarpus = new Joint("LeftCarpus", JointLocation.LeftFore);
            LeftCannon = new Joint("LeftCannon", JointLocation.LeftFore);
            LeftForeFetlock = new Joint("LeftForeFetlock", JointLocation.LeftFore);
            LeftForeHoof = new Joint("LeftForeHoof", JointLocation.LeftFore);

            RightStifle = new Joint("RightStifle", JointLocation.RightRear);
            RightHock = new Joint("RightHock", JointLocation.RightRear);
            RightRearFetlock = new Joint("RightRearFetlock", JointLocation.RightRear);
            RightRearHoof = new Joint("RightRearHoof", JointLocation.RightRear);

            LeftStifle = new Joint("LeftStifle", JointLocation.LeftRear);
            LeftHock = new Joint("LeftHock", JointLocation.LeftRear);
            LeftRearFetlock = new Joint("LeftRearFetlock", JointLocation.LeftRear);
            LeftRearHoof = new Joint("LeftRearHoof", JointLocation.LeftRear);
        }

        public Limb Limb
        {
            get
            {
                // Each of the four locations maps to the Limb with the same location. Any other
                // JointLocation value has no limb and throws InvalidOperationException.
                switch (Location)
                {
                    case JointLocation.RightFore: return Limb.RightFore;
                    case JointLocation.LeftFore: return Limb.LeftFore;
                    case JointLocation.RightRear: return Limb.RightRear;
                    case JointLocation.LeftRear: return Limb.LeftRear;
                    default: throw new InvalidOperationException();
                }
            }
        }

        private Joint(string key, JointLocation location) : base(key, location) { }

        public static class Groups
        {
            /// <summary>
            /// Groups is a separate static class, so these arrays are filled when Groups is first
            /// used. Reading the Joint fields runs Joint's static constructor first, and that
            /// constructor never touches Groups, so the arrays receive the already-built instances.
            /// </summary>
            public static readonly Joint[]
                RightFore = { Joint.RightCarpus, Joint.RightCannon, Joint.RightForeFetlock, Joint.RightForeHoof },
                LeftFore = { Joint.LeftCarpus, Joint.LeftCannon, Joint.LeftForeFetlock, Joint.LeftForeHoof },
                RightRear = { Joint.RightStifle, Joint.RightHock, Joint.RightRearFetlock, Joint.RightRearHoof },
                LeftRear = { Joint.LeftStifle, Joint.LeftHock, Joint.LeftRearFetlock, Joint.LeftRearHoof };
        }
    }
}
