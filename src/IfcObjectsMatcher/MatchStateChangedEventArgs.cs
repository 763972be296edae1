using System;

namespace IfcObjectsMatcher
{
    /// <summary>
    /// Состояние сопоставления MatchObject'а изменилось
    /// </summary>
    public class MatchStateChangedEventArgs : EventArgs
    {
        private MatchState oldState;
        private MatchState newState;

        /// <summary>
        /// Старое состояние MatchObject'а
        /// </summary>
        public MatchState OldState { get => oldState; private set => oldState = value; }

        /// <summary>
        /// Новое состояние MatchObject'а
        /// </summary>
        public MatchState NewState { get => newState; private set => newState = value; }

        /// <summary>
        /// Создаёт экземпляр MatchStateChangedEventArgs с указанными старым и новым состояниями MatchObject'а
        /// </summary>
        /// <param name="oldState">Старое состояние</param>
        /// <param name="newState">Новое состояние</param>
        public MatchStateChangedEventArgs(MatchState oldState, MatchState newState)
        {
            // The old state is the value before the change, and the new one is the value being
            // assigned, which SetState guarantees differ.
            OldState = oldState;
            NewState = newState;
        }
    }
}
