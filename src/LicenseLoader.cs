/*
 * Applies the Aspose license from "Aspose.Total.lic"; each call builds a new License and replaces
 * the stored one.
 */
using Aspose.Tasks;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.GarveRa
{
    internal static class LicenseLoader
    {
        static License License { get; set; }

        internal static void EnsureLicenseIsLoaded()
        {
            License = new License();
            License.SetLicense("Aspose.Total.lic");
        }
    }
}
