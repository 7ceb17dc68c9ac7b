/*
 * Checks FamilyManager2020v2 helpers one rule at a time: family lookup by name, the one-slot
 * Request, file associations and RegistryWrapper writes, the last two against real keys under
 * HKEY_CLASSES_ROOT that each test deletes in finally.
 */
using System;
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
            // Lower case differs from the loaded Double Door, so IsRevitFamilyLoaded returns null:
            // names must match exactly, case included.
            MyVars1.singleton.FamilyName = "double door";
            Assert.Null(LoadHelper.IsRevitFamilyLoaded(uiApp));
            MyVars1.singleton.FamilyName = "Double Door";
            Assert.Equal("Double Door", LoadHelper.IsRevitFamilyLoaded(uiApp).Name);
        }

        [Fact]
        public void RequestIsTakenOnceAndTheLastMadeWins()
        {
            Request request = new RequestHandler().Request;
            // Take on a request never made gives None, and a Take resets the request, as the
            // second Take after Select shows.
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

        [Fact]
        public void RegistryWriteOfAnEnumKeepsTheBinaryOrStringKindThere()
        {
            // RegistryWrapper is created by reflection from its full name in the add-in's
            // assembly, and its Write is called the same way.
            object wrapper = Activator.CreateInstance(typeof(ExtApp).Assembly.GetType("FamilyManager2020v2.RegistryWrapper"));
            RegistryKey key = Registry.ClassesRoot.CreateSubKey(".fmtest");
            key.SetValue("bin", new byte[4], RegistryValueKind.Binary);
            key.SetValue("str", "x00000000");
            key.Close();
            try
            {
                // DayOfWeek.Saturday is 6, so the binary value becomes 6 in four little-endian
                // bytes and the string value becomes x00000006, each keeping the kind it had
                // before.
                wrapper.GetType().GetMethod("Write").Invoke(wrapper, new object[] { ".fmtest", "bin", DayOfWeek.Saturday });
                wrapper.GetType().GetMethod("Write").Invoke(wrapper, new object[] { ".fmtest", "str", DayOfWeek.Saturday });
                key = Registry.ClassesRoot.OpenSubKey(".fmtest");
                Assert.Equal(new byte[] { 6, 0, 0, 0 }, (byte[])key.GetValue("bin"));
                Assert.Equal("x00000006", key.GetValue("str"));
                key.Close();
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(".fmtest");
            }
        }
    }
}
