namespace Jaltalia.Windows.Forms.Printing.Internal
{
    /// <summary>
    /// constants for the printing contract
    /// </summary>
    public static class PrintingContract
    {
        /// <summary>
        /// the namespace for the printing contract
        /// </summary>
        public const string Namespace = @"http://jaltalia.example/Printing";
    }
}
