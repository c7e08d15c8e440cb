/*
 * Checks the generated Resources class: every public static string property must be non-empty, and
 * the licence line must contain %1$s before %2$s.
 */
using InstallerGUI.Properties;
using System.Reflection;
using Xunit;

namespace InstallerGUI.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryResourceHasText()
        {
            foreach (PropertyInfo property in typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (property.PropertyType == typeof(string))
                    Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name);
            }
        }

        [Fact]
        public void LicenceLineMarksTheLinkWithFirstThenSecondToken()
        {
            string agreement = Resources.PC_DEX_BODY_I_AGREE_TO_THE_DEX_FOR_PC_SOFTWARE_LICENCE_AGREEMENT;

            // The range 0 to the second index minus one fails if either token is missing, because
            // IndexOf gives -1, or if the first token comes after the second.
            Assert.InRange(agreement.IndexOf("%1$s"), 0, agreement.IndexOf("%2$s") - 1);
        }
    }
}
