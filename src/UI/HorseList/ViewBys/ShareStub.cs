/*
 * Row of the share query: the holder's name and the share as a fraction.
 */
namespace AldeTro.UI.HorseList.ViewBys
{
    public class ShareStub
    {
        public string DisplayName { get; set; }
        public decimal TheShare { get; set; }
    }
}
