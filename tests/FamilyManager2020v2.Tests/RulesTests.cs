using Autodesk.Revit.UI;
using Microsoft.Win32;
using Xunit;

namespace FamilyManager2020v2.Tests
{
    public class RulesTests
    {
        [Fact]
        public void IsRevitFamilyLoadedMatchesTheExactFamilyName()
        {
            UIApplication uiApp = Session.Start();
            Session.LoadType(uiApp, "Double Door", "1830 x 2134mm");
            MyVars1.singleton.FamilyName = "double door";
            Assert.Null(LoadHelper.IsRevitFamilyLoaded(uiApp));
            MyVars1.singleton.FamilyName = "Double Door";
            Assert.Equal("Double Door", LoadHelper.IsRevitFamilyLoaded(uiApp).Name);
        }

        [Fact]
        public void RequestIsTakenOnceAndTheLastMadeWins()
        {
            Request request = new RequestHandler().Request;
            Assert.Equal(RequestId.None, request.Take());
            request.Make(RequestId.None);
            request.Make(RequestId.Select);
            Assert.Equal(RequestId.Select, request.Take());
            Assert.Equal(RequestId.None, request.Take());
        }

        [Fact]
        public void FileAssociationExistsOnlyForARegisteredExtension()
        {
            Registry.ClassesRoot.CreateSubKey(".fmtest").SetValue("", "fmtest.Document");
            try
            {
                Assert.True(new FileAssociationInfo(".fmtest").Exists);
                Assert.False(new FileAssociationInfo(".fmnone").Exists);
                Assert.False(new FileAssociationInfo("").Exists);
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(".fmtest");
            }
        }
    }
}
