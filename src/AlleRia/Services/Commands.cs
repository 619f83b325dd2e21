namespace AlleRia.Services
{
    /// <summary>
    /// One entry of the page's PrintPacks list.
    /// </summary>
    public class PrintCommand
    {
        public string Printer { get; set; }
        public string Command { get; set; }
    }

    /// <summary>
    /// The page's GoCashDro request.
    /// </summary>
    public class CashDroCommand
    {
        public decimal Total { get; set; }
        public string Aliasid { get; set; }
    }
}
