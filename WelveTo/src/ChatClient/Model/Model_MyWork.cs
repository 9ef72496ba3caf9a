namespace ChatClient.Model
{
    /// <summary>
    /// A company whose customer service the signed-in user works for.
    /// </summary>
    public class Model_MyWork
    {
        public string KodeCompany { get; set; }
        public string NamaCompany { get; set; }
    }
}
