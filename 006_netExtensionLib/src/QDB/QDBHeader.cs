using System;
using System.Runtime.InteropServices;

namespace netExtensionLib.QDB
{
    /// <summary>
    /// Заголовок файла QDB
    /// 
    /// Внимание зашифрованный файл перед вначалом будет содержать специальный
    /// заголовок, который отделен от файла, и является исторической ошибкой
    /// разработчика.
    /// 
    /// v3 позиция файла идентификации смещена на 2 байта по причине наличия
    /// ключа длиной 2 байта. Формат ключа будет описываться далее
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct QDBHeader
    {
        /// <summary>
        /// Позиция индекса
        /// </summary>
        public Int64 IndexOffset;
        /// <summary>
        /// Версия файла
        /// </summary>
        public byte Version;
        /// <summary>
        /// Флаг подвала
        /// </summary>
        public byte HasFooter;
        /// <summary>
        /// Флаг для вежения новых функций, требует перезапись файла при использовании
        /// </summary>
        public byte BF1;
        /// <summary>
        /// Флаг для вежения новых функций, требует перезапись файла при использовании
        /// </summary>
        public byte BF2;
        /// <summary>
        /// Размер подвала
        /// </summary>
        public Int32 FooterSize;
        /// <summary>
        /// Позиция подвала
        /// </summary>
        public Int64 FooterOffset;
        /// <summary>
        /// Резервные позиции для новых функций, требует перезапись файла при использовании
        /// </summary>
        public Int64 F3;
        /// <summary>
        /// With Pack = 4 the header is 64 bytes: IndexOffset at 0, the four byte flags at 8–11,
        /// FooterSize at 12, FooterOffset at 16, and F3 to F7 at 24, 32, 40, 48 and 56. Adding or
        /// reordering fields shifts these offsets.
        /// </summary>
        public Int64 F4;
        public Int64 F5;
        public Int64 F6;
        public Int64 F7;
    }
}
