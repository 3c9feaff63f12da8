using System;
using System.Collections;

namespace ValraDor.Xls.OLE
{
    /// <summary>
    /// Определяет место в документе OLE, которое может хранить другие объекты
    /// </summary>
    internal class StorageEntry : DirectoryEntry
    {
        /// <summary>
        /// Представляет коллекцию дочерних элементов хранилища
        /// </summary>
        private SortedList items = new SortedList(new OleRedBlackNameComparer());

        /// <summary>
        /// Создает новый экземпляр класса
        /// </summary>
        public StorageEntry()
            : base(EntryType.Storage)
        {
        }

        /// <summary>
        /// Добавляет в контейнер дочерних элементов указанный документ
        /// </summary>
        /// <param name="entry">Хранилище, которое будет добавлено</param>
        /// <param name="name">Имя хранилища</param>
        public void Add(DirectoryEntry entry, string name)
        {
            // A null name throws on this length read; names over 31 characters are rejected with
            // an exception.
            if (name.Length > 31)
            {
                throw new Exception("Name of entry is longer than maximum length of 31 characters: " + name + ".");
            }
            // A duplicate name is ignored and the first entry kept; use the string indexer to
            // replace an entry.
            if (!items.ContainsKey(name))
            {
                items.Add(name, entry);
            }
        }

        /// <summary>
        /// Возвращает количество элементов в контейнере
        /// </summary>
        public int Count
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// Возвращает позицию указанного документа в контейнере
        /// </summary>
        /// <param name="name">Имя документа</param>
        /// <returns>Номер позиции</returns>
        public int GetIndex(string name)
        {
            // Returns -1 when no entry has this name.
            return items.IndexOfKey(name);
        }

        /// <summary>
        /// Возвращает имя документа по указанному индексу
        /// </summary>
        /// <param name="index">Индекс документа</param>
        /// <returns>Имя документа</returns>
        public string GetName(int index)
        {
            return (string)items.GetKey(index);
        }

        /// <summary>
        /// Проверяет, содержит ли контейнер объект с заданным ключом
        /// </summary>
        /// <param name="name">Ключ для проверки</param>
        /// <returns>true, если объект с заданным ключом найден; в противном случае — false</returns>
        public bool Contains(string name)
        {
            return items.ContainsKey(name);
        }

        /// <summary>
        /// Возвращает документ по заданному индексу
        /// </summary>
        /// <param name="index">Номер позиции</param>
        /// <returns>объект <see cref="DirectoryEntry"/></returns>
        public DirectoryEntry this[int index]
        {
            get 
            {
                // The index follows the comparer's order, not insertion order; an index outside 0
                // to Count - 1 throws.
                return items.GetByIndex(index) as DirectoryEntry;
            }
        }

        /// <summary>
        /// Возвращает документ по заданному имени
        /// </summary>
        /// <param name="name">Имя документа</param>
        /// <returns>объект <see cref="DirectoryEntry"/></returns>
        public DirectoryEntry this[string name]
        {
            get 
            { 
                // An unknown name gives null rather than an exception.
                return items[name] as DirectoryEntry;
            }
            set
            {
                // Replaces the entry stored under this name, or adds it when the name is absent.
                items[name] = value;
            }
        }

        /// <summary>
        /// Удаляет объект из контейнера
        /// </summary>
        /// <param name="name">Имя объекта для удаления</param>
        public void Remove(string name)
        {
            // Removing a name that is not present does nothing.
            items.Remove(name);
        }

        /// <summary>
        /// Удаляет объект из контейнера по заданному индексу
        /// </summary>
        /// <param name="index">Номер позиции объекта для удаления</param>
        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        /// <summary>
        /// Содержит в себе инструменты для сравнения документов
        /// </summary>
        protected class OleRedBlackNameComparer : IComparer
        {
            /// <summary>
            /// Orders names by length first, then by ordinal character codes, so "B" sorts before
            /// "AA" and "Z" before "a".
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                // Keys here are always strings; any other key type fails these casts.
                string a = (string)x;
                string b = (string)y;
                if (a.Length < b.Length)
                {
                    return -1;
                }
                else if (a.Length > b.Length)
                {
                    return 1;
                }
                else
                {
                    return string.CompareOrdinal(a, b);
                }
            }
        }
    }
}
