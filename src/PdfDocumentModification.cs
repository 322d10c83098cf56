using System;

namespace LTDClient.Core
{
    /// <summary>
    /// Абстрактный класс, инкапсулирующий какое-либо изменение документа.
    /// </summary>
    public abstract class DocumentModification
    {
        #region Privates
        // то же самое, что и в наследниках- нужно для, например, штамповки, котоыре провоодится не inline
        private bool _inline;
        #endregion

        public DocumentModification(bool inline = false)
        {
            // Only InlineDocumentModification passes true; direct subclasses default to
            // non-inline.
            Inline = inline;
        }

        /// <summary>
        /// Проводится ли действие inline.
        /// </summary>
        public bool Inline
        {
            get
            {
                return _inline;
            }

            private set
            {
                _inline = value;
            }
        }

        public override string ToString()
        {
            // For example, AddPagesModification prints "AddPages".
            return GetType().Name.Replace("Modification", string.Empty);
        }
    }

    /// <summary>
    /// Абстрактный класс, инкапсулирующий inline-действие над документом.
    /// </summary>
    public abstract class InlineDocumentModification : DocumentModification
    {
        public InlineDocumentModification() : base(true)
        { }
    }

    /// <summary>
    /// Класс, инкапсулирующий добавление страниц.
    /// </summary>
    public class AddPagesModification : InlineDocumentModification
    {
        public AddPagesModification() { }
    }

    /// <summary>
    /// Класс, инкапсулирующий рисование текста.
    /// </summary>
    public class AddTextModification : InlineDocumentModification
    {
        public AddTextModification() { }
    }

    /// <summary>
    /// Класс, инкапсулирующий добавлениe AcroForm-поля.
    /// </summary>
    public class CreateFieldModification : InlineDocumentModification
    {
        public CreateFieldModification() { }
    }

    /// <summary>
    /// Класс, инкапсулирующий добавлениe пустого AcroForm-поля цифровой подписи.
    /// </summary>
    public class AddEmptySignatureFieldModification : InlineDocumentModification
    {
        public AddEmptySignatureFieldModification() { }
    }

    /// <summary>
    /// Класс, инкапсулирующий добавлениe картинки на страницу, добавление/обновление QR-кода
    /// </summary>
    public class ImageAnnotationModification : InlineDocumentModification
    {
        public ImageAnnotationModification() { }
    }

    /// <summary>
    /// Класс, инкапсулирующий изменения метаданных.
    /// </summary>
    public class MetadataModification : InlineDocumentModification
    {
        public MetadataModification() { }
    }

    /// <summary>
    /// Класс, инкапсулирующий добавление нового документа в коллекцию.
    /// </summary>
    public class PortfolioModification : InlineDocumentModification
    {
        public PortfolioModification() { }
    }

    /// <summary>
    /// Класс, инкапсулирующий удаление внедренного документа.
    /// </summary>
    public class RemoveAttachmentModification : InlineDocumentModification
    {
        public RemoveAttachmentModification() { }
    }

    /// <summary>
    /// Класс, инкапсулирующий удаление страниц.
    /// </summary>
    public class RemovePagesModification : InlineDocumentModification
    {
        public RemovePagesModification() { }
    }

    /// <summary>
    /// Класс, инкапсулирующий поворот документа.
    /// </summary>
    public class RotationModification : InlineDocumentModification
    {
        /// <summary>
        /// Хранит поворот страниц документа.
        /// </summary>
        private eDirection _direction;

        /// <summary>
        /// Тип для описывания направления поворота.
        /// </summary>
        public enum eDirection
        {
            Left = 0,
            Right
        }

        public RotationModification(eDirection direction) 
        {
            Direction = direction;
        }

        /// <summary>
        /// Направление поворота.
        /// </summary>
        public eDirection Direction
        {
            get
            {
                return _direction;
            }

            private set
            {
                _direction = value;
            }
        }

        public override string ToString()
        {
            // For example, "Rotation Left".
            return base.ToString() + " " + Direction.ToString();
        }
    }
}
