namespace DrameNia.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ресурса .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DrameNia.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на English.
        /// </summary>
        internal static string AGENTen {
            get {
                return ResourceManager.GetString("AGENTen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НТ-Агент.
        /// </summary>
        internal static string AGENTru {
            get {
                return ResourceManager.GetString("AGENTru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ALL DONE.
        /// </summary>
        internal static string ALLDONEen {
            get {
                return ResourceManager.GetString("ALLDONEen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все готово!.
        /// </summary>
        internal static string ALLDONEru {
            get {
                return ResourceManager.GetString("ALLDONEru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ASSIST components, wrong spellings.
        /// </summary>
        internal static string ASSISTen {
            get {
                return ResourceManager.GetString("ASSISTen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Модули ASSIST.
        /// </summary>
        internal static string ASSISTru {
            get {
                return ResourceManager.GetString("ASSISTru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на "OBRIZO New release."
        ///
        ///Your old version will expire soon!
        ///
        ///To get new one please buy new key on our site.
        /// </summary>
        internal static string BUYNEWKEYen {
            get {
                return ResourceManager.GetString("BUYNEWKEYen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на "ОРФО Обновилось!"
        ///
        ///В вашей версии программы осталось мало времени.
        ///
        ///Пожалуйста перейдите на наш сайт чтобы приобрести ключ для новой версии.
        /// </summary>
        internal static string BUYNEWKEYru {
            get {
                return ResourceManager.GetString("BUYNEWKEYru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Close.
        /// </summary>
        internal static string CLOSEen {
            get {
                return ResourceManager.GetString("CLOSEen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закрыть.
        /// </summary>
        internal static string CLOSEru {
            get {
                return ResourceManager.GetString("CLOSEru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на There were some errors while copying, setup could not continue.
        /// </summary>
        internal static string COPYERRORSen {
            get {
                return ResourceManager.GetString("COPYERRORSen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Во время копирования файла возникли ошибки, установка не может быть продолжена.
        /// </summary>
        internal static string COPYERRORSru {
            get {
                return ResourceManager.GetString("COPYERRORSru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Checking digital signature of {0}....
        /// </summary>
        internal static string DIGSIGCHECKen {
            get {
                return ResourceManager.GetString("DIGSIGCHECKen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}: проверяется цифровая подпись....
        /// </summary>
        internal static string DIGSIGCHECKru {
            get {
                return ResourceManager.GetString("DIGSIGCHECKru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Errors occured while downloading:
        ///.
        /// </summary>
        internal static string DLERRORSen {
            get {
                return ResourceManager.GetString("DLERRORSen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При загрузке модулей возникли проблемы:
        ///.
        /// </summary>
        internal static string DLERRORSru {
            get {
                return ResourceManager.GetString("DLERRORSru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Downloading {0}, {1}/{2}....
        /// </summary>
        internal static string DOWNPROGen {
            get {
                return ResourceManager.GetString("DOWNPROGen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Загружается {0}, {1}/{2}....
        /// </summary>
        internal static string DOWNPROGru {
            get {
                return ResourceManager.GetString("DOWNPROGru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No digital signature described or digital signature is wrong.
        ///File {0} can´t be installed..
        /// </summary>
        internal static string DSIGERRORSen {
            get {
                return ResourceManager.GetString("DSIGERRORSen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подпись файла {0} отсутствует, или цифровая подпись некорректна,
        ///обновление не может быть продолжено..
        /// </summary>
        internal static string DSIGERRORSru {
            get {
                return ResourceManager.GetString("DSIGERRORSru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Editing-module.
        /// </summary>
        internal static string EDITORen {
            get {
                return ResourceManager.GetString("EDITORen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактирование текста.
        /// </summary>
        internal static string EDITORru {
            get {
                return ResourceManager.GetString("EDITORru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Grammar dictionary.
        /// </summary>
        internal static string GRAMDICen {
            get {
                return ResourceManager.GetString("GRAMDICen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Грамматический словарь.
        /// </summary>
        internal static string GRAMDICru {
            get {
                return ResourceManager.GetString("GRAMDICru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Grammar-module.
        /// </summary>
        internal static string GRAMen {
            get {
                return ResourceManager.GetString("GRAMen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Грамматика.
        /// </summary>
        internal static string GRAMru {
            get {
                return ResourceManager.GetString("GRAMru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фактчекер-Помощь.
        /// </summary>
        internal static string HELPen {
            get {
                return ResourceManager.GetString("HELPen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фактчекер-Помощь.
        /// </summary>
        internal static string HELPru {
            get {
                return ResourceManager.GetString("HELPru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Installing updates....
        /// </summary>
        internal static string INSTALLUPDen {
            get {
                return ResourceManager.GetString("INSTALLUPDen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установка обновления....
        /// </summary>
        internal static string INSTALLUPDru {
            get {
                return ResourceManager.GetString("INSTALLUPDru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на MS Office spellchecker.
        /// </summary>
        internal static string MSOFFICEen {
            get {
                return ResourceManager.GetString("MSOFFICEen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверка MS Office.
        /// </summary>
        internal static string MSOFFICEru {
            get {
                return ResourceManager.GetString("MSOFFICEru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на MS Office Panel.
        /// </summary>
        internal static string MSPANELen {
            get {
                return ResourceManager.GetString("MSPANELen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Панель для Microsoft Office.
        /// </summary>
        internal static string MSPANELru {
            get {
                return ResourceManager.GetString("MSPANELru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No updates needed.
        /// </summary>
        internal static string NOUPDATEen {
            get {
                return ResourceManager.GetString("NOUPDATEen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не требуется обновления.
        /// </summary>
        internal static string NOUPDATEru {
            get {
                return ResourceManager.GetString("NOUPDATEru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованный ресурс типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap OBRIZO {
            get {
                object obj = ResourceManager.GetObject("OBRIZO", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Russian cultural heritage.
        /// </summary>
        internal static string RUCOen {
            get {
                return ResourceManager.GetString("RUCOen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отечественное культурное наследие.
        /// </summary>
        internal static string RUCOru {
            get {
                return ResourceManager.GetString("RUCOru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Setup module.
        /// </summary>
        internal static string SETUPen {
            get {
                return ResourceManager.GetString("SETUPen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление установки.
        /// </summary>
        internal static string SETUPru {
            get {
                return ResourceManager.GetString("SETUPru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Spelling dictionary.
        /// </summary>
        internal static string SPELLDICen {
            get {
                return ResourceManager.GetString("SPELLDICen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Орфографический словарь.
        /// </summary>
        internal static string SPELLDICru {
            get {
                return ResourceManager.GetString("SPELLDICru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Orthography-module.
        /// </summary>
        internal static string SPELLen {
            get {
                return ResourceManager.GetString("SPELLen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Орфография.
        /// </summary>
        internal static string SPELLru {
            get {
                return ResourceManager.GetString("SPELLru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Teaching-module.
        /// </summary>
        internal static string TEACHen {
            get {
                return ResourceManager.GetString("TEACHen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим обучения.
        /// </summary>
        internal static string TEACHru {
            get {
                return ResourceManager.GetString("TEACHru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Thesaurus.
        /// </summary>
        internal static string THESen {
            get {
                return ResourceManager.GetString("THESen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тезаурус.
        /// </summary>
        internal static string THESru {
            get {
                return ResourceManager.GetString("THESru", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованный ресурс типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap update_p2 {
            get {
                object obj = ResourceManager.GetObject("update_p2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованный ресурс типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap update_p3 {
            get {
                object obj = ResourceManager.GetObject("update_p3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
