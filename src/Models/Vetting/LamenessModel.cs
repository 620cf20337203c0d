/*
 * Scores lameness checks. CalculateAverage reduces one record to a single grade. BuildDescription
 * runs it over every record of a packaged check and returns a one-line summary naming the worst
 * joint or limb, or a message saying the check is invalid, incomplete or free of lameness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace AldeTro.Models.Vetting
{
    public class LamenessModel
    {
        /// <summary>
        /// A record naming a limb returns its Grade unchanged. A record naming a joint returns the
        /// mean of Grade, Flexion and Effusion: for example, 2, 1 and 3 give 6 / 3 = 2. A null in
        /// any of the three makes the sum and the result null. A Joint key that Parse does not
        /// recognise throws.
        /// </summary>
        public static decimal? CalculateAverage(Lameness lameness)
        {
            const int lamenessParameterCount = 3;

            if (lameness == null)
                throw new ArgumentNullException("lameness");

            var joint = JointOrLimb.Parse(lameness.Joint);
            if (joint is Limb)
                // limbs only have Grade
                return lameness.Grade;

            decimal? total = lameness.Grade + lameness.Flexion + lameness.Effusion;

            return total / lamenessParameterCount;
        }

        public static string BuildDescription(AldeTro.Composites.LamenessPackaged scoring)
        {
            decimal maximumSeverityGrade = 0;
            JointOrLimb maximumSeverityGradeJoint = null;

            // Counts records per limb. For the check to be complete, each limb must end at exactly
            // its joint count of four.
            var jointCount = new Dictionary<Limb, int>(4) { { Limb.LeftFore, 0 }, { Limb.LeftRear, 0 }, { Limb.RightFore, 0 }, { Limb.RightRear, 0 } };

            foreach (var lameness in scoring.Lamenesses)
            {
                var grade = LamenessModel.CalculateAverage(lameness);
                if (grade == null)
                    return "Invalid lameness check - incomplete";

                var joint = JointOrLimb.Parse(lameness.Joint);

                var limb = joint as Limb;
                if (limb != null)
                {
                    // A limb-level record counts as covering all of that limb's joints, so it sets
                    // the count to four outright instead of adding one.
                    jointCount[limb] = limb.Joints.Count;
                }
                else
                {
                    // A joint record adds one to its limb. A repeated joint, or a joint on a limb
                    // that already had a limb record, pushes the count past four, and the check
                    // then reads as incomplete.
                    jointCount[((Joint)joint).Limb]++;
                }

                // The comparison is strict and starts from zero. Ties keep the earliest record,
                // and grades of zero or below never set a worst joint, which leads to "No lameness
                // found".
                if (grade > maximumSeverityGrade)
                {
                    maximumSeverityGrade = grade.Value;
                    maximumSeverityGradeJoint = joint;
                }
            }
            
            // An empty Lamenesses list leaves every count at zero and also returns this message.
            if (jointCount.Any(kvp => kvp.Value != kvp.Key.Joints.Count))
                return "New lameness check - incomplete";

            if (maximumSeverityGradeJoint == null)
                return "No lameness found";

            // The 0.## format drops trailing zeros and rounds to two places: 2.50 prints as 2.5
            // and 1.3333 as 1.33.
            return "Max score: " + maximumSeverityGrade.ToString("0.##") + " (" + maximumSeverityGradeJoint.Name + ")";
        }
    }
}
