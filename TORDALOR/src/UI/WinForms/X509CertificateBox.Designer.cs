using System.Windows.Forms;

namespace TORDALOR.UI.WinForms
{
    public enum X509CertificateBoxStore
    {
        My = (int)System.Security.Cryptography.X509Certificates.StoreName.My,
        AddressBook = (int)System.Security.Cryptography.X509Certificates.StoreName.AddressBook
    }

    public enum X509CertificateBoxMode
    {
        View,
        Select,
        Run
    }
}
