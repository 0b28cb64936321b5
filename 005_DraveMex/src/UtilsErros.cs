/*
 * Shows an exception's message and stack trace in a modal error box titled "ERRO".
 */
using System;
using System.Windows.Forms;

namespace DraveMex
{
    public static class UtilsErros
    {
        public static void ExDefault(Exception ex)
        {
            MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace, "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

    }
}
