// Stand-in for Tulpep.ActiveDirectoryObjectPicker, which wraps the Windows directory object picker
// (not served). This dialog lists this machine's local user accounts and returns the one picked; a
// local account carries none of the directory attributes asked for, so each of them is null.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Tulpep.ActiveDirectoryObjectPicker
{
    [Flags]
    public enum ObjectTypes
    {
        None = 0,
        Users = 1,
        Groups = 2,
        Computers = 4,
        All = Users | Groups | Computers
    }

    [Flags]
    public enum Locations
    {
        None = 0,
        LocalComputer = 1,
        JoinedDomain = 2,
        All = LocalComputer | JoinedDomain
    }

    public class DirectoryObject
    {
        public string Name { get; }
        public string Upn { get; }

        /// <summary>
        /// One value for each name of AttributesToFetch, in the same order.
        /// </summary>
        public object[] FetchedAttributes { get; }

        public DirectoryObject(string name, string upn, object[] fetchedAttributes)
        {
            Name = name;
            Upn = upn;
            FetchedAttributes = fetchedAttributes;
        }
    }

    public class DirectoryObjectPickerDialog : CommonDialog
    {
        public ObjectTypes AllowedObjectTypes { get; set; }
        public ObjectTypes DefaultObjectTypes { get; set; }
        public Locations AllowedLocations { get; set; }
        public Locations DefaultLocations { get; set; }
        public bool MultiSelect { get; set; }
        public bool ShowAdvancedView { get; set; }
        public Collection<string> AttributesToFetch { get; } = new Collection<string>();
        public DirectoryObject[] SelectedObjects { get; private set; } = new DirectoryObject[0];

        /// <summary>
        /// The local accounts of this machine, from the system's account list.
        /// </summary>
        public static string[] GetLocalAccounts()
        {
            return File.ReadAllLines("/etc/passwd").Select(line => line.Split(':')[0]).Where(name => name.Length > 0).OrderBy(name => name).ToArray();
        }

        public override void Reset()
        {
            SelectedObjects = new DirectoryObject[0];
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            using (Form form = new Form { Text = "Select Users", ClientSize = new Size(300, 320), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                ListBox list = new ListBox { Dock = DockStyle.Fill, SelectionMode = MultiSelect ? SelectionMode.MultiExtended : SelectionMode.One };
                list.Items.AddRange(GetLocalAccounts());
                Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                list.DoubleClick += (sender, e) => form.DialogResult = DialogResult.OK;
                if (form.ShowDialog() != DialogResult.OK || list.SelectedItems.Count == 0)
                {
                    return false;
                }
                SelectedObjects = list.SelectedItems.Cast<string>().Select(name => new DirectoryObject(name, null, new object[AttributesToFetch.Count])).ToArray();
                return true;
            }
        }
    }

    public static class NameTranslator
    {
        /// <summary>
        /// A user principal name is translated by a directory, and none is reached from here.
        /// </summary>
        public static string TranslateUpnToDownLevel(string upn)
        {
            throw new InvalidOperationException("No directory is reachable to translate the user principal name " + upn);
        }
    }
}
