namespace MelleRa.Windows.Controls.Gantt.Resources {
    using System.Collections.Generic;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public class LocalizedStrings {
        
        static Dictionary<string, string> _userDict;
        private static StringLibrary resource1 = new StringLibrary();

        static LocalizedStrings()
        {
            _userDict = new Dictionary<string, string>();
        }
                        
        public static string GetLocalizedString(string name)
        {
            if (_userDict.ContainsKey(name))
            {
                return _userDict[name];
            }
            return StringLibrary.ResourceManager.GetString(name, StringLibrary.Culture);
        }
        
        public static void OverrideLocalizedString(string name, string value)
        {
            if(value == null)
            {
                _userDict.Remove(name);
                return;
            }
            _userDict[name] = value;
        }
    }
}
