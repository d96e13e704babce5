/*
 * Each test feeds fixed values to one helper and compares them with literal expected results, so a
 * change to any helper's rules shows up here as a mismatch; none of these tests use the shared
 * managers or saved settings.
 */
using System.Linq;
using GalteRo;
using MsgBoxEx;
using Xunit;

namespace GalteRo.Tests
{
    /// <summary>
    /// The rules the jobs rest on: user rights, string checks and encodings, the tree walk and the
    /// message box check box tracking.
    /// </summary>
    public class HelperTests
    {
        [Fact]
        public void PermissionNeedsEveryBitAndAnyPermissionOne()
        {
            PermissionHelper.EUserRights media = PermissionHelper.EUserRights.GetRtsp | PermissionHelper.EUserRights.AccessMedia;

            // hasPermission needs every flag of the mask: 0x20 passes the any-check below but
            // fails this one, so the test expects it to carry one of the two flags and 0x60 both.
            Assert.True(PermissionHelper.hasPermission(0x60, media));
            Assert.False(PermissionHelper.hasPermission(0x20, media));
            Assert.True(PermissionHelper.hasPermission((uint)PermissionHelper.USER_RIGHTS_ADMIN, PermissionHelper.EUserRights.SetSystem));
            Assert.False(PermissionHelper.hasPermission((uint)PermissionHelper.USER_RIGHTS_GUEST, PermissionHelper.EUserRights.SetSystem));
            Assert.True(PermissionHelper.hasPermission(0x80000000, PermissionHelper.EUserRights.Internal));

            Assert.True(PermissionHelper.hasAnyPermission(0x20, media));
            Assert.False(PermissionHelper.hasAnyPermission(0x01, media));
            // An empty mask (None) is expected to fail the any-check even when every bit is set.
            Assert.False(PermissionHelper.hasAnyPermission(0xFFFFFFFF, PermissionHelper.EUserRights.None));
        }

        [Fact]
        public void IPAndPortChecks()
        {
            Assert.Equal("192.168.0.10", "192.168.0.10".GetValidIPAddress());
            // The result is the parsed address in its normal form, not the input text: ::0001
            // comes back as ::1.
            Assert.Equal("::1", "::0001".GetValidIPAddress());
            Assert.Null("camera".GetValidIPAddress());

            Assert.True("65535".IsValidPort());
            Assert.False("65536".IsValidPort());
            Assert.False("-1".IsValidPort());
            Assert.False("http".IsValidPort());
            // With the extra argument 0, port 0 is rejected while 80 passes.
            Assert.False("0".IsValidPort(0));
            Assert.True("80".IsValidPort(0));
        }

        [Fact]
        public void PercentEncodingRoundTrip()
        {
            // Hyphen and dot are escaped too, as %2D and %2E, and space becomes %20 rather than a
            // plus.
            Assert.Equal("a%2Db%2Ec%20%28x%29", "a-b.c (x)".PercentEncode());
            Assert.Equal("a-b.c (x)", "a%2Db%2Ec%20%28x%29".PercentDecode());
            // The UTF-8 variant escapes each byte: ü is the two bytes C3 BC, ~ the byte 7E.
            Assert.Equal("%C3%BC%7E", "ü~".PercentEncodeUTF8());
        }

        [Fact]
        public void Base64AndHashes()
        {
            Assert.Equal("YWJj", "abc".EncodeBase64());
            Assert.Equal("abc", "YWJj".DecodeBase64());
            // Input that is not Base64 is expected back unchanged instead of an exception.
            Assert.Equal("not base64!", "not base64!".DecodeBase64());
            Assert.Equal("", "".EncodeBase64());

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".ComputeMD5());
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", "abc".ComputeMD5(true));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", "abc".ComputeSHA1());
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", "abc".ComputeSHA256());
        }

        [Fact]
        public void FlattenWalksPreOrderWithoutDuplicates()
        {
            TreeNode<string> root = new TreeNode<string>("/sd/");
            TreeNode<string> records = root.AddChild("/sd/record000/");
            records.AddChildren("/sd/record000/a.mp4", "/sd/record000/b.mp4");
            root.AddChild("/sd/images000/");
            // A second child with a value already present: it shows up only once in the flattened
            // list.
            root.AddChild("/sd/record000/");

            // Pre-order: each node comes before its children, and children come in the order they
            // were added.
            Assert.Equal(new[] { "/sd/", "/sd/record000/", "/sd/record000/a.mp4", "/sd/record000/b.mp4", "/sd/images000/" }, root.Flatten().ToArray());
            Assert.Same(root, records.Parent);
        }

        [Fact]
        public void CheckBoxDataIsModifiedOnlyWithAListener()
        {
            MsgBoxExCheckBoxData silent = new MsgBoxExCheckBoxData();
            silent.CheckBoxIsChecked = true;
            // Without a PropertyChanged listener, setting a property leaves IsModified false.
            Assert.False(silent.IsModified);

            MsgBoxExCheckBoxData watched = new MsgBoxExCheckBoxData();
            watched.PropertyChanged += (sender, e) => { };
            watched.CheckBoxText = "Do not show again";
            Assert.True(watched.IsModified);

            // IsModified can be reset by hand, which clears the flag.
            watched.IsModified = false;
            Assert.False(watched.IsModified);
        }
    }
}
