using System;
using System.Reflection;
using System.Resources;
using System.Collections.Generic;
using System.Text;

namespace TORDALOR.Utility.Reflection
{
    #region Атрибут FriendlyName

    /// <summary>
    /// атрибут для простой поддержки локализации классов, перечислений, свойств и полей
    /// </summary>
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Enum |
                    AttributeTargets.Property |
                    AttributeTargets.Field)]
    public sealed class FriendlyNameAttribute : Attribute
    {
        string _resID = string.Empty;
        string _resBase = string.Empty;
        Type _resType;
        Assembly _resAsm;
        ResourceManager resman = null;

        /// <summary>
        /// Конструктор атрибута FriendlyName
        /// </summary>
        /// <param name="resBase">Базовое имя файла ресурсов</param>
        /// <param name="resID">Id строки в файле ресурсов</param>
        public FriendlyNameAttribute(string resBase, Type typeToRestoreAsm, string resID)
        {
            _resType = typeToRestoreAsm;            
            _resBase = resBase;
            _resAsm =  typeToRestoreAsm.Assembly;
            _resID = resID;
        }

        /// <summary>
        /// Конструктор атрибута FriendlyName
        /// </summary>
        /// <param name="resType">Тип класса ресурсов</param>
        /// <param name="resID">Id строки в файле ресурсов</param>
        public FriendlyNameAttribute(Type resType, string resID)
        {
            _resType = resType;
            _resBase = resType.FullName;
            _resAsm = resType.Assembly;            
            _resID = resID;
        }

        /// <summary>
        /// Конструктор атрибута FriendlyName
        /// </summary>
        /// <param name="resType">Тип класса ресурсов</param>
        public FriendlyNameAttribute(Type resType) : this(resType, null) { }

        /// <summary>
        /// Дружеское имя
        /// </summary>
        public string FriendlyName { get { return GetString(_resID); } }

        #region Кэширование

        static readonly Dictionary<string, string> Cache = new Dictionary<string,string>();

        /// <summary>
        /// Возвращает строку из кэша
        /// </summary>
        /// <param name="id">Id строки</param>
        public static string GetCachedString(string id)
        {
            lock (Cache)
            {
                return Cache.ContainsKey(id) ? Cache[id] : null;
            }
        }

        /// <summary>
        /// Устанавливает строку в кэш
        /// </summary>
        /// <param name="id">Id строки</param>
        /// <param name="friendlyName">Дружеское имя</param>
        public static void SetCachedString(string id, string friendlyName)
        {
            if (string.IsNullOrEmpty(friendlyName))
                return;

            lock (Cache)
            {
                if (Cache.ContainsKey(id))
                    return;
                Cache.Add(id, friendlyName);
            }
        }

        #endregion

        #region GetString             

        /// <summary>
        /// Возвращает строку по ID
        /// </summary>
        /// <param name="id">ID строки</param>
        /// <returns>Строка</returns>
        public string GetString(string id)
        {
            var hit = GetCachedString(id);
            if (!string.IsNullOrEmpty(hit))
                return hit;

            string val = string.Empty;
            try
            {
                val = ResMan.GetString(id);
            }
            catch 
            {}

            if (string.IsNullOrEmpty(val))
            {
                resman = null;
                try
                {
                    val = ResMan.GetString(id);
                }
                catch 
                {}
            }
            SetCachedString(id, val);
            return val;
        }

        /// <summary>
        /// Возвращает список значений перечисления с их дружескими именами
        /// </summary>
        /// <returns>Пары значение - имя</returns>
        public static List<KeyValuePair<T, string>> EnumFriendlyNames<T>() where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T is not an Enum type!");

            var result = new List<KeyValuePair<T, string>>();

            foreach (T val in Enum.GetValues(typeof(T)))
            {
                result.Add(new KeyValuePair<T,string>(val, EnumFriendlyName(typeof(T), Convert.ToInt32(val))));
            }

            return result;
        }

        /// <summary>
        /// Извлекает из кэша дружественное имя перечислителя
        /// </summary>
        /// <param name="Enum">Тип перечисления</param>
        /// <param name="value">Значение перечислителя</param>
        private static string GetEnumFriendlyNameFromCache(Type Enum, int value)
        {
            lock (EnumFriendlyNameCache)
            {
                if (!EnumFriendlyNameCache.ContainsKey(Enum))
                    return null;
                if (!EnumFriendlyNameCache[Enum].ContainsKey(value))
                    return null;
                return EnumFriendlyNameCache[Enum][value];
            }
        }

        /// <summary>
        /// Помещает в кэш дружественное имя перечислителя
        /// </summary>
        /// <param name="Enum">Тип перечисления</param>
        /// <param name="value">Значение перечислителя</param>
        /// <param name="name">Дружественное имя</param>
        private static void SetEnumFriendlyNameCache(Type Enum, int value, string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            lock (EnumFriendlyNameCache)
            {
                if (!EnumFriendlyNameCache.ContainsKey(Enum))
                    EnumFriendlyNameCache.Add(Enum, new Dictionary<int, string>());
                if (EnumFriendlyNameCache[Enum].ContainsKey(value))
                    return;
                EnumFriendlyNameCache[Enum].Add(value, name);
            }
        }

        private static readonly Dictionary<Type, Dictionary<int, string>> EnumFriendlyNameCache = new Dictionary<Type, Dictionary<int, string>>();

        /// <summary>
        /// Возвращает дружеское имя перечислителя
        /// </summary>
        /// <param name="Enum">Тип перечисления</param>
        /// <param name="value">Значение перечислителя</param>
        public static string EnumFriendlyName(Type Enum, int value)
        {
            var hit = GetEnumFriendlyNameFromCache(Enum, value);
            if (!string.IsNullOrEmpty(hit))
                return hit;

            foreach (FieldInfo fi in Enum.GetFields())
                if (!fi.IsSpecialName)
                    if (value == Convert.ToInt32(fi.GetRawConstantValue()))
                    {
                        FriendlyNameAttribute attr = null;
                        foreach (FriendlyNameAttribute atr in fi.GetCustomAttributes(typeof(FriendlyNameAttribute), false)) {attr = atr;}

                        if (attr != null)
                        {
                            if (attr._resID == null)
                                attr._resID = string.Format("{0}_{1}", Enum.Name, fi.Name);
                            var name = attr.FriendlyName;
                            SetEnumFriendlyNameCache(Enum, value, name);
                            return name;
                        }

                        FriendlyNameAttribute attrEnum = null;
                        foreach (FriendlyNameAttribute atr in Enum.GetCustomAttributes(typeof(FriendlyNameAttribute), false)) {attrEnum = atr;}
                        if (attrEnum != null)
                        {
                            var name = attrEnum.GetString(string.Format("{0}_{1}", Enum.Name, fi.Name));
                            SetEnumFriendlyNameCache(Enum, value, name);
                            return name;
                        }                        
                        SetEnumFriendlyNameCache(Enum, value, fi.Name);
                        return fi.Name;
                    }
            return null;
        }

        /// <summary>
        /// Возвращает дружеское имя класса
        /// </summary>
        /// <param name="Type">Тип класса</param>
        public static string TypeFriendlyName(Type Type)
        {
            object[] atrs = Type.GetCustomAttributes(typeof(FriendlyNameAttribute), true);
            if ((atrs != null) && (1 == atrs.Length))
            {
                FriendlyNameAttribute fna = (FriendlyNameAttribute)atrs[0];
                // As in EnumFriendlyName, an attribute without an id names the string by the type.
                if (fna._resID == null)
                    fna._resID = Type.Name;
                return fna.FriendlyName;
            }
            return Type.Name;
        }

        /// <summary>
        /// Возвращает дружеское имя свойства класса
        /// </summary>
        /// <param name="type">Тип класса</param>
        /// <param name="propName">Имя свойства класса</param>
        public static string PropFriendlyName(Type type, string propName)
        {
            string name = propName;
            foreach (PropertyInfo pi in type.GetProperties())
            {
                if (pi.Name == propName)
                {
                    object[] atrs = pi.GetCustomAttributes(typeof(FriendlyNameAttribute), true);
                    if (atrs == null || 1 != atrs.Length)
                    {
                        break;
                    }
                    FriendlyNameAttribute fna = (FriendlyNameAttribute)atrs[0];
                    // An attribute without an id names the string Type_Property.
                    if (fna._resID == null)
                        fna._resID = string.Format("{0}_{1}", type.Name, propName);
                    name = fna.FriendlyName;
                    break;
                }
            }
            return name;
        }

        #endregion

        private ResourceManager ResMan
        {
            get
            {
                if (resman == null)
                {      
                    resman = new ResourceManager(_resBase, _resAsm);
                }

                return resman;
            }
        }
    }    

    #endregion
}
