/*
 * Builds the about text from the dialog's looked-up string plus the build tag, fills in the
 * version number, and lays the result out as scroll list lines.
 */
using System;
using AJavaTools;
using UnityEngine;

public class AboutDialog : ScrollListDialog
{
    private void Start()
    {
        string str = BriteviaCore.FindString(text, textLocalized);
        str = str + "\n\n" + Properties.GetBuildTag();
        if (!String.IsNullOrEmpty(str) && defaultItemPrefab != null) {
            // With major 1, minor 4 and micro 2 this gives "1.4.2", which replaces each {0} in the
            // combined text.
            string version = string.Format(
                "{0}.{1}.{2}",
                GameInfo.GetVersionMajor(),
                GameInfo.GetVersionMinor(),
                GameInfo.GetVersionMicro());
            str = string.Format(str, version);
            FormatAndAddTextToList(str, defaultItemPrefab);
        }
    }
}
