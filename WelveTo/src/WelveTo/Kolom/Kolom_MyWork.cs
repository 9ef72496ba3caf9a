/*
 * Plain holder of two string properties, both null until set.
 */
namespace WelveTo.Kolom
{
    public class Kolom_MyWork
    {
        public string KodeCompany { get; set; }

        public string NamaCompany { get; set; }
    }
}
