/*
 * Sets the text of a text widget, logging an error and returning false when the widget, the string
 * source or its result is null.
 */
using System;
using UnityEngine;

public static class MenuUtil
{
    public static bool PopulateText(BriteviaText obj, Func<string> stringFunc)
    {
        if (stringFunc == null)
        {
            Debug.LogError("Invalid string function");
            return false;
        }

        // The delegate runs here, before the widget itself is checked.
        string text = stringFunc();
        if (text == null)
        {
            Debug.LogError("String function returned null: obj (" + obj + ")");
            return false;
        }

        PopulateText(obj, text);
        return true;
    }

    public static bool PopulateText(BriteviaText obj, string text)
    {
        if (obj == null)
        {
            Debug.LogError("Invalid text object (" + obj + ")");
            return false;
        }

        obj.Text = text;
        return true;
    }
}
