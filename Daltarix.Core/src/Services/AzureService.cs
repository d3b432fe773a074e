namespace Daltarix.Core.Services
{
    /// <summary>
    /// Azure service
    /// </summary>
    internal class AzureService
    {
        /// <summary>
        /// Constructs Azure service
        /// </summary>
        public AzureService()
        {
        }
    }
}
