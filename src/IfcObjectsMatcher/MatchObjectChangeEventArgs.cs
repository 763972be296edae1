using System;

namespace IfcObjectsMatcher
{
    /// <summary>
    /// Изменени в MatchObject'е
    /// </summary>
    /// <typeparam name="T">Тип объектов конструкции, с которыми ассоциируются MatchObject'ы</typeparam>
    public class MatchObjectChangeEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Измененный MatchObject
        /// </summary>
        public MatchObject<T> ChangedMatch;
        /// <summary>
        /// MatchObject, сопоставляемый с измененным
        /// </summary>
        public MatchObject<T> MatchedObject;

        /// <summary>
        /// Создаёт экземпляр MatchObjectChangeEventArgs с указанными измененным MatchObject'ом и сопоставляемым с ним MatchObject'ом
        /// </summary>
        /// <param name="matchedObject">Сопоставляемый объект</param>
        /// <param name="changedMatch">Изменённый объект сопоставления</param>
        public MatchObjectChangeEventArgs(MatchObject<T> matchedObject, MatchObject<T> changedMatch)
        {
            // The constructor arguments are in the opposite order to the field declarations: the
            // first argument is MatchedObject and the second is ChangedMatch.
            ChangedMatch = changedMatch;
            // Callers pass the object that raises the change first, so MatchedObject holds the
            // object whose match changed and ChangedMatch holds its counterpart.
            MatchedObject = matchedObject;
        }
    }

    /// <summary>
    /// Отмена сопоставления MatchObject'а
    /// </summary>
    /// <typeparam name="T">Тип объектов конструкции, с которыми ассоциируются MatchObject'ы</typeparam>
    public class RemoveMatchObjectCancelEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Сопоставление, которое отменяется
        /// </summary>
        public MatchObject<T> RemovedMatch;
        /// <summary>
        /// MatchObject, сопоставляемый с измененным
        /// </summary>
        public MatchObject<T> MatchedObject;
        /// <summary>
        /// True, если необходимо отменить отмену сопоставления
        /// </summary>
        public bool Cancel = false;

        /// <summary>
        /// Создаёт экземпляр RemoveMatchObjectCancelEventArgs с указанными отменяемым сопоставлением и сопоставляемым с ним MatchObject'ом
        /// </summary>
        /// <param name="matchedObject">Сопоставляемый объект</param>
        /// <param name="removedMatch">Отменяемое сопоставление</param>
        public RemoveMatchObjectCancelEventArgs(MatchObject<T> matchedObject, MatchObject<T> removedMatch)
        {
            // As in MatchObjectChangeEventArgs, the first argument is MatchedObject and the second
            // is RemovedMatch.
            RemovedMatch = removedMatch;
            MatchedObject = matchedObject;
        }
    }
}
