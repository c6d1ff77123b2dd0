using System;
using System.Collections.Generic;

namespace CryptoClient
{
    /// <summary>
    /// Навигационная информация для мастера
    /// обработки файлов.
    /// </summary>
    public class WizardContext<T> where T: FileData
    {
        /// <summary>
        /// Список файлов с параметрами обработки.
        /// </summary>
        public List<T> Tasks;
        /// <summary>
        /// Мастер, использующий эту структуру.
        /// </summary>
        public Wizard<T> Wizard { get; set; }
        /// <summary>
        /// Тип обрабатываемого файла.
        /// </summary>
        public T Type = default(T);

        /// <summary>
        /// Создает экземпляр структуры.
        /// </summary>
        public WizardContext()
        {
            // Tasks starts as an empty list, never null, so the wizard can add files straight
            // away; Type, by contrast, stays null until it is assigned.
            Tasks = new List<T>();
        }
    }
}
