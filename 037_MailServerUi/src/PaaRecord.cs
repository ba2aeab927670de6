namespace MailServerUi
{
    /// <summary>A batch of numbered "PA" accounts to create (prefix + number, one password), as PAAForm asks for it.</summary>
    public class PaaRecord
    {
        public string Prefix { get; set; } = "";
        public int StartingNumber { get; set; }
        public int EndingNumber { get; set; }
        public string Password { get; set; } = "";
    }
}
