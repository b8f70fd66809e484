/*
 * Runs the picker dialog and keeps the first selected certificate. It then prints the name that
 * Helper builds from the subject, each listed subject part whose value is not empty, and the ИНН.
 * The exit code is 1 when the dialog is not confirmed or nothing is selected, and 0 otherwise.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using TORDALOR.Crypto;
using CertificateStore = TORDALOR.UI.WinForms.CertificateStore.CertificateStore;

namespace Example
{
    /// <summary>
    /// Opens the certificate picker over the current user's stores and prints the subject name
    /// parts of the chosen certificate.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main()
        {
            X509Certificate2 certificate;
            using (CertificateStore store = new CertificateStore(CertificateStore.StoreType.All, false, true, null, null))
            {
                // Pressing OK with an empty selection counts the same as cancelling, so index 0
                // below always exists.
                if (store.ShowDialog() != DialogResult.OK || store.SelectedCertificates.Count == 0)
                {
                    Console.WriteLine("Сертификат не выбран.");
                    return 1;
                }
                certificate = store.SelectedCertificates[0];
            }

            Console.WriteLine("ФИО: " + Helper.GetFioFromNameComponent(certificate.Subject));
            foreach (string component in new[] { "CN", "SN", "G", "T", "O", "OU", "L", "S", "C", "E" })
            {
                string value = Helper.GetNameComponent(certificate.Subject, component);
                if (!string.IsNullOrEmpty(value))
                    Console.WriteLine(component + ": " + value);
            }
            Console.WriteLine("ИНН: " + Helper.GetInnFromCertificate(certificate));
            return 0;
        }
    }
}
