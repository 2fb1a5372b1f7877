/*
 * Saves and loads lists of node ids as a PFS file with a FlagSet section, holding a Count keyword
 * and keywords numbered Flag1 to FlagN. The write and load methods show a file dialog only when no
 * file name is passed, and they stop if the dialog is cancelled. For example, ids A and B are
 * written as Count 2, Flag1 (msm_Node, A) and Flag2 (msm_Node, B). Loading reads parameter 2 of
 * each FlagN back into a list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.Welrilio.MapView.Properties;
using LANNOLOR.PFS;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools.BasisTools
{
    public class MapToolFlagPathPfsHelper
    {
        public static string SaveFileName()
        {
            var o = new SaveFileDialog
            {
                Filter = Resources.PathFileFilter,
                FilterIndex = 1,
                RestoreDirectory = false,
                Title = Resources.PathWriteFile
            };
            // A cancelled dialog returns null, which the write and load methods treat as a reason
            // to stop.
            if (o.ShowDialog() == DialogResult.OK) return o.FileName;
            return null;
        }

        public static string OpenFileName()
        {
            var o = new OpenFileDialog
            {
                Filter = Resources.PathFileFilter,
                FilterIndex = 1,
                RestoreDirectory = false,
                Title = Resources.PathLoadFile
            };
            if (o.ShowDialog() == DialogResult.OK) return o.FileName;
            return null;
        }

        public static void WriteFlagsToFile(IList<string> idList, string fileName = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = SaveFileName();
                // Cancelling the dialog writes no file.
                if (fileName == null) return;
            }
            var fs = new PFSBuilder();
            fs.AddTarget("FlagSet");
            fs.AddKeywordValues("Count", idList.Count);
            var i = 1;
            foreach (var id in idList)
            {
                fs.AddKeywordValues("Flag" + i, "msm_Node", id);
                i++;
            }
            fs.EndSection();
            fs.Write(fileName);
        }

        public static IList<string> LoadFlagsFromFile(string fileName = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = OpenFileName();
                // A null result means the dialog was cancelled or the file has no FlagSet section.
                // A file whose Count is 0 gives an empty list instead.
                if (fileName == null) return null;
            }
            var fs = new PFSFile(fileName);
            var t = fs.GetTarget("FlagSet");
            if (t == null)
                return null;
            var list = new List<string>();
            int count = t.GetKeyword("Count").GetParameter(1).ToInt();
            // Numbering starts at 1, the same as the writer, and Count sets how many Flag keywords
            // are read.
            for (var i = 1; i <= count; i++)
            {
                var keyworkName = "Flag" + i;
                string flag = t.GetKeyword(keyworkName).GetParameter(1).ToString();
                // Parameter 2 holds the id. Parameter 1 holds the type tag that the writer stores
                // as msm_Node.
                string id = t.GetKeyword(keyworkName).GetParameter(2).ToString();
                list.Add(id);
            }
            return list;
        }
    }
}
