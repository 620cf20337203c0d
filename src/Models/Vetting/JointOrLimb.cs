/*
 * Base for limbs and joints. It holds a key and a location, derives side and fore/rear flags from
 * the location, and resolves text keys back to the shared Limb and Joint instances. Equals,
 * GetHashCode and the == and != operators all compare keys ignoring case, so two objects whose
 * keys differ only in case count as equal.
 */
using System;
using Talroto.Text;

namespace AldeTro.Models.Vetting
{
    public abstract class JointOrLimb : IEquatable<JointOrLimb>
    {
        /// <summary>
        /// Searches the four limbs in fixed order, testing each limb's own key before its four
        /// joints, and returns the first case-insensitive match. For example, "leftcarpus" misses
        /// RightFore and its joints, then matches Joint.LeftCarpus under LeftFore. A null or empty
        /// key throws ArgumentException and an unknown key throws InvalidOperationException, so a
        /// caller never gets null back.
        /// </summary>
        public static JointOrLimb Parse(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("key");

            foreach (var limb in new[] { Limb.RightFore, Limb.LeftFore, Limb.RightRear, Limb.LeftRear })
            {
                // A null limb, joint list or joint throws here rather than being skipped, so that
                // state gives a different error from an unknown key.
                if (limb == null)
                    throw new InvalidOperationException("Limb is null!");

                if (limb.Joints == null)
                    throw new InvalidOperationException("Limb.Joints is null!");

                if (limb.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                    return limb;

                foreach (var joint in limb.Joints)
                {
                    if (joint == null)
                        throw new InvalidOperationException("Joint is null!");

                    if (joint.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                        return joint;
                }
            }

            throw new InvalidOperationException("'" + key + "' is not a well-known joint or limb.");
        }

        public string Key { get; }
        public JointLocation Location { get; }

        public bool IsLeft => Location == JointLocation.LeftFore || Location == JointLocation.LeftRear;
        public bool IsRight => Location == JointLocation.RightFore || Location == JointLocation.RightRear;

        public bool IsFore => Location == JointLocation.LeftFore || Location == JointLocation.RightFore;
        public bool IsRear => Location == JointLocation.LeftRear || Location == JointLocation.RightRear;

        public string Name => TextUtil.SplitOnCaps(Key);

        protected JointOrLimb(string key, JointLocation location)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty.");

            if (key.IndexOf(' ') != -1)
                throw new ArgumentException("Key cannot contain spaces.");

            Key = key;
            Location = location;
        }

        public bool Equals(JointOrLimb other)
        {
            // Types are not compared, so a Joint and a Limb with the same key would be equal. The
            // defined keys are all distinct, so this does not arise among the shared instances.
            return other != null && string.Equals(Key, other.Key, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as JointOrLimb);
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals, so equal keys give equal hashes.
            // The Dictionary keyed by Limb in LamenessModel depends on this.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Key);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// object.Equals handles a null on either side and otherwise calls the overridden Equals,
        /// so x == null is true only for a null reference.
        /// </summary>
        public static bool operator ==(JointOrLimb j1, JointOrLimb j2) { return object.Equals(j1, j2); }
        public static bool operator !=(JointOrLimb j1, JointOrLimb j2) { return !object.Equals(j1, j2); }
    }
}
