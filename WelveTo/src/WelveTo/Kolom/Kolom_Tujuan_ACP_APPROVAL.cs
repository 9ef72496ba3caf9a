/*
 * Wraps a single string UserID, which is null until assigned.
 */
namespace WelveTo.Kolom
{
    public class Kolom_Tujuan_ACP_APPROVAL
    {
        public string UserID { get; set; }
    }
}
