/*
 * Defines assembly-level attributes that carry a build date and company contact details (address,
 * phone, web site, support e-mail and support phone), each as a plain value read back through a
 * read-only property. Every one of them is sealed, allowed once per assembly, not inherited and
 * visible to COM. They only hold data, so anything that uses them has to read them by reflection
 * over the assembly's custom attributes.
 */
using System;
using System.Runtime.InteropServices;

namespace TORDALOR.Utility.Reflection
{
    #region Дата окончательной сборки

    /// <summary>
    /// Дата окончательной сборки
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyBuildDateAttribute : Attribute
    {
        /// <summary>
        /// Set only by a constructor and exposed through BuildDate. DateTime is not a valid
        /// attribute argument type, so only the year, month, day overload works when the attribute
        /// is applied, and the other overload serves code that constructs it directly. The int
        /// overload gives midnight and throws ArgumentOutOfRangeException for an impossible date
        /// such as month 2, day 30.
        /// </summary>
        DateTime _buildDate;

        /// <summary>
        /// Конструктор класса Attribute
        /// </summary>
        /// <param name="buildDate">Дата сборки</param>
        public AssemblyBuildDateAttribute(DateTime buildDate) { _buildDate = buildDate; }

        /// <summary>
        /// Конструктор класса Attribute
        /// </summary>
        /// <param name="year">Год</param>
        /// <param name="month">Месяц</param>
        /// <param name="day">День</param>
        public AssemblyBuildDateAttribute(int year, int month, int day) { _buildDate = new DateTime(year, month, day); }

        /// <summary>
        /// Дата выпуска версии
        /// </summary>
        public DateTime BuildDate { get { return _buildDate; } }
    }

    #endregion

    #region Свойства компании

    /// <summary>
    /// Адрес
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyCompanyAddressAttribute : Attribute
    {
        /// <summary>
        /// Stored exactly as given, null included, and no format is checked.
        /// </summary>
        string _address;

        /// <summary>
        /// Адрес
        /// </summary>
        /// <param name="address">Адрес</param>
        public AssemblyCompanyAddressAttribute(string address) { _address = address; }

        /// <summary>
        /// Адрес
        /// </summary>
        public string Address { get { return _address; } }
    }

    /// <summary>
    /// Телефон
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyCompanyPhoneAttribute : Attribute
    {
        /// <summary>
        /// Company phone kept as free text. It is separate from AssemblySupportPhoneAttribute,
        /// which holds the support number even though both summaries read the same.
        /// </summary>
        string _phone;

        /// <summary>
        /// Телефон
        /// </summary>
        /// <param name="phone">телефон</param>
        public AssemblyCompanyPhoneAttribute(string phone) { _phone = phone; }

        /// <summary>
        /// Телефон
        /// </summary>
        public string Phone { get { return _phone; } }
    }

    /// <summary>
    /// Веб сайт
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyCompanyWebSiteAttribute : Attribute
    {
        /// <summary>
        /// Stored verbatim, and nothing here checks that it is a well-formed URL.
        /// </summary>
        string _website;

        /// <summary>
        /// Веб сайт
        /// </summary>
        /// <param name="website">Веб сайт</param>
        public AssemblyCompanyWebSiteAttribute(string website) { _website = website; }

        /// <summary>
        /// Веб сайт
        /// </summary>
        public string WebSite { get { return _website; } }
    }

    /// <summary>
    /// Эл. почта
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblySupportEmailAttribute : Attribute
    {
        /// <summary>
        /// Stored verbatim, and no address format is validated.
        /// </summary>
        string _supportEmail;

        /// <summary>
        /// Эл. почта
        /// </summary>
        /// <param name="supportEmail">Эл. почта</param>
        public AssemblySupportEmailAttribute(string supportEmail) { _supportEmail = supportEmail; }

        /// <summary>
        /// Эл. почта
        /// </summary>
        public string SupportEmail { get { return _supportEmail; } }
    }

    /// <summary>
    /// Телефон
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblySupportPhoneAttribute : Attribute
    {
        /// <summary>
        /// Support phone, distinct from the company phone held by AssemblyCompanyPhoneAttribute.
        /// </summary>
        string _supportPhone;

        /// <summary>
        /// Телефон
        /// </summary>
        /// <param name="supportPhone">Телефон</param>
        public AssemblySupportPhoneAttribute(string supportPhone) { _supportPhone = supportPhone; }

        /// <summary>
        /// Телефон
        /// </summary>
        public string SupportPhone { get { return _supportPhone; } }
    }

    #endregion
}
