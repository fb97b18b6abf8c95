/*
 * Reads every public static string property of Strings by reflection, requires each to be
 * non-blank and checks one format string's layout.
 */
using System.Reflection;
using Localization.Resources;
using Xunit;

namespace RenbeNia.Tests
{
    public class StringsTests
    {
        [Fact]
        public void EveryStringTheProgramReadsResolves()
        {
            PropertyInfo[] aStrings = typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static);
            int aCount = 0;
            foreach (PropertyInfo aString in aStrings)
            {
                if (aString.PropertyType != typeof(string)) { continue; }
                Assert.False(string.IsNullOrWhiteSpace((string)aString.GetValue(null)), aString.Name);
                aCount++;
            }
            // The count is exact, so adding or removing a string property needs this number
            // changed.
            Assert.Equal(67, aCount);
            // Carriage returns are removed so the check holds whether the resource uses CRLF or LF
            // line ends.
            Assert.Equal("Present App Version: 1\nOS Version: 2\n.NET Runtime: 3", string.Format(Strings.AboutWindowText, 1, 2, 3).Replace("\r", ""));
        }
    }//end class StringsTests

}//end namespace RenbeNia.Tests
