/*
 * Field attributes for enum members: a fixed description text, a resource name used to look a
 * description up, and a flag that leaves a member out when members are enumerated.
 * MultipleEnumDescription reuses the description storage but can be applied several times to one
 * field.
 */
using System;

namespace TORDALOR.Utility.Reflection
{
    #region Описание поля перечисления

    /// <summary>
    /// Атрибут для установки простого описания для полей перечислений.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class EnumDescriptionAttribute : Attribute
    {
        /// <summary>
        /// Readonly, so the text is fixed at construction.
        /// </summary>
        public readonly string Description;

        public EnumDescriptionAttribute(string description)
        {
            Description = description;
        }
    }

    #endregion

    /// <summary>
    /// Because it derives from EnumDescriptionAttribute, a lookup for the base type also returns
    /// these instances, so one field can yield several descriptions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
    public class MultipleEnumDescription : EnumDescriptionAttribute
    {
        public MultipleEnumDescription(string description) : base(description) { }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class EnumResourceDescriptionAttribute : Attribute
    {     
        /// <summary>
        /// Holds only the resource entry's name, and nothing here resolves it.
        /// </summary>
        public readonly string ResourceName;

        /// <summary>
        /// Создание экземпляра EnumResourceDescriptionAttribute
        /// </summary>
        /// <param name="resourceName">Имя ресурса в формате Assembly_Enum_Value</param>
        public EnumResourceDescriptionAttribute(string resourceName)
        {
            ResourceName = resourceName;
        }
    }

    #region Исключение поля перечисления при перечислении

    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public sealed class ExcludeDuringEnumerationAttribute : Attribute
    {
        public ExcludeDuringEnumerationAttribute(bool isExcluded)
        {
            IsExcluded = isExcluded;
        }

        /// <summary>
        /// Unlike the other attributes here, this one can still be changed after construction.
        /// </summary>
        public bool IsExcluded { get; set; }
    }

    #endregion
}
