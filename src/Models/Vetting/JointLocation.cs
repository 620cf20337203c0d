/*
 * Four limb positions, right and left for fore and rear, valued 0 to 3.
 */
namespace AldeTro.Models.Vetting
{
    public enum JointLocation
    {
        RightFore,
        LeftFore, 
        RightRear, 
        LeftRear
    }
}
