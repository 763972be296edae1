using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IfcObjectsMatcher
{
    /// <summary>
    /// Сопоставление объекта конструкции и IFC-объекта
    /// </summary>
    /// <typeparam name="T">Сопоставляемый объект конструкции</typeparam>
    public class MatchObject<T>
    {
        /// <summary>
        /// Сообщает о том, что свойство объекта было сопоставлено
        /// </summary>
        public event EventHandler<MatchObjectChangeEventArgs<T>> PropertyMatchAdded;

        /// <summary>
        /// Сообщает о том, что объект конструкции или свойство объекта было сопоставлено
        /// </summary>
        public event EventHandler<MatchObjectChangeEventArgs<T>> MatchAdded;

        /// <summary>
        /// Сообщает о том, что сопоставление свойства объекта было отменено
        /// </summary>
        public event EventHandler<MatchObjectChangeEventArgs<T>> PropertyMatchRemoved;

        /// <summary>
        /// Сообщает о том, что сопоставление объекта конструкции или свойства объекта отменяется
        /// </summary>
        public event EventHandler<RemoveMatchObjectCancelEventArgs<T>> MatchRemoving;

        /// <summary>
        /// Сообщает о том, что сопоставление объекта конструкции или свойства объекта было отменено
        /// </summary>
        public event EventHandler<MatchObjectChangeEventArgs<T>> MatchRemoved;

        /// <summary>
        /// Сообщает о том, что состояние MatchObject'а изменилось
        /// </summary>
        public event EventHandler<MatchStateChangedEventArgs> MatchStateChanged;

        private MatchObjectPropertyCollection properties;
        private List<MatchObject<T>> matchedObjects = new List<MatchObject<T>>();
        private MatchType matchType;
        private MatchState state;
        private MatchState defaultState;
        private int matchedPropertiesCount;
        private string name;
        private T associatedObject;
        private List<string> values = new List<string>();
        private MatchObjectType matchObjectType;
        private MatchObject<T> parent;
        /// <summary>
        /// Создаёт объект для сопоставления с определённым именем и состоянием по-умолчанию
        /// </summary>
        /// <param name="name">Имя объекта</param>
        /// <param name="defaultState">Состояние по умолчанию</param>
        public MatchObject(string name, MatchState defaultState)
        {
            // MatchType is set before anything else so every instance starts as one-to-one;
            // AddMatchedObject rejects a second match unless this is changed.
            MatchType = MatchType.OneToOne;
            // The collection keeps this instance as owner so that every property added through it
            // gets Parent set to this object.
            properties = new MatchObjectPropertyCollection(this);
            Name = name;
            DefaultState = defaultState;
            // The state field starts at the first enum value, so SetState only raises
            // MatchStateChanged when DefaultState differs from it; Parent is still null here, so
            // nothing propagates upward.
            SetState(DefaultState);
        }

        /// <summary>
        /// Создаёт объект для сопоставления с определённым именем, состоянием по-умолчанию и значением, по которому будет осуществляться сопоставление
        /// </summary>
        /// <param name="name">Имя объекта</param>
        /// <param name="defaultState">Состояние по умолчанию</param>
        /// <param name="objectValue">Значение, по которому будет осуществляться сопоставление объекта</param>
        public MatchObject(string name, MatchState defaultState, string objectValue)
            : this(name, defaultState)
        {
            // AddValue ignores null or empty values, so passing null leaves Values empty.
            AddValue(objectValue);
            // Every object built with a value is a root until a later constructor overrides the
            // type, which keeps GetRoot able to stop at it.
            MatchObjectType = MatchObjectType.RootObject;
        }

        /// <summary>
        /// Создаёт объект для сопоставления с определённым именем, состоянием по-умолчанию, значением и связанным объектом, с которым осуществляется операция сопоставления
        /// </summary>
        /// <param name="name">Имя объекта</param>
        /// <param name="defaultState">Состояние по умолчанию</param>
        /// <param name="objectValue">Значение, по которому будет осуществляться сопоставление объекта</param>
        /// <param name="associatedObject">Объект конструкции</param>
        public MatchObject(string name, MatchState defaultState, string objectValue, T associatedObject)
            : this(name, defaultState, objectValue)
        {
            AssociatedObject = associatedObject;
        }

        /// <summary>
        /// Создаёт объект для сопоставления с определённым именем, состоянием по-умолчанию, значением, связанным объектом, с которым осуществляется операция сопоставления, и типом объекта сопоставления
        /// </summary>
        /// <param name="name">Имя объекта</param>
        /// <param name="defaultState">Состояние по умолчанию</param>
        /// <param name="objectValue">Значение, по которому будет осуществляться сопоставление объекта</param>
        /// <param name="associatedObject">Объект конструкции</param>
        /// <param name="matchObjectType">Тип объекта сопоставления</param>
        public MatchObject(string name, MatchState defaultState, string objectValue, T associatedObject, MatchObjectType matchObjectType)
            : this(name, defaultState, objectValue, associatedObject)
        {
            // Runs after the chained constructors have already marked the object as RootObject, so
            // the type is replaced here.
            MatchObjectType = matchObjectType;
            // SetState is repeated after the type change; it does nothing if the state is already
            // DefaultState.
            SetState(DefaultState);
        }

        /// <summary>
        /// Создаёт новый MatchObject с теми же значениями, что и существующий
        /// </summary>
        /// <param name="source">Объект сопоставления</param>
        public MatchObject(MatchObject<T> source)
            : this(source.Name, source.DefaultState, null, source.AssociatedObject, source.MatchObjectType)
        {
            MatchType = source.MatchType;
            // The chained constructor was given a null value, so the values are copied here one by
            // one; empty entries are skipped just as AddValue would skip them.
            foreach (string s in source.Values)
            {
                if (!string.IsNullOrEmpty(s)) AddValue(s);
            }
            // Copying the state and then resetting it to DefaultState can raise two
            // MatchStateChanged events; the copy ends up in DefaultState, not in the state of the
            // source.
            State = source.State;
            SetState(DefaultState);
            // Properties are copied recursively through this constructor, and Add sets each copy's
            // Parent to this object; existing matches are not copied.
            foreach (MatchObject<T> item in source.Properties)
            {
                Properties.Add(new MatchObject<T>(item));
            }
        }

        /// <summary>
        /// Возможные типы сопоставления
        /// </summary>
        public MatchType MatchType { get => matchType; set => matchType = value; }

        /// <summary>
        /// Объект конструкции
        /// </summary>
        public T AssociatedObject { get => associatedObject; internal set => associatedObject = value; }

        /// <summary>
        /// Тип объекта сопоставления
        /// </summary>
        public MatchObjectType MatchObjectType { get => matchObjectType; internal set => matchObjectType = value; }

        /// <summary>
        /// Родительский объект сопоставления
        /// </summary>
        public MatchObject<T> Parent { get => parent; private set => parent = value; }

        /// <summary>
        /// Состояние сопоставления объекта
        /// </summary>
        public MatchState State
        {
            get
            {
                return state;
            }

            set
            {
                SetState(value);
            }
        }

        /// <summary>
        /// Состояние сопоставлвения объекта "по умолчанию" - в случае, если не все свойства объекта были сопоставлены или в сопоставлении используются значения, отличные от тех, которые известны
        /// </summary>
        public MatchState DefaultState { get => defaultState; private set => defaultState = value; }

        /// <summary>
        /// Количество свойств объекта, которые были сопоставлены
        /// </summary>
        public int MatchedPropertiesCount { get => matchedPropertiesCount; private set => matchedPropertiesCount = value; }

        /// <summary>
        /// Свойства объекта
        /// </summary>
        public MatchObjectPropertyCollection Properties
        {
            get
            {
                return properties;
            }
        }

        /// <summary>
        /// Значения сопоставляемого объекта, по которым он может искаться в IFC-объектах
        /// </summary>
        public ReadOnlyCollection<string> Values
        {
            get
            {
                return values.AsReadOnly();
            }
        }

        /// <summary>
        /// Объекты, с которыми сопоставлен объект
        /// </summary>
        public ReadOnlyCollection<MatchObject<T>> MatchedObjects
        {
            get
            {
                return matchedObjects.AsReadOnly();
            }
        }

        /// <summary>
        /// Имя объекта
        /// </summary>
        public string Name { get => name; set => name = value; }

        /// <summary>
        /// Полное имя - свойство содержит имя объекта, предваряемое именем свойства
        /// </summary>
        public string CompoundName
        {
            get
            {
                // A property inside a property set is still named after the root, not after its
                // set, for example "Wall.Height" rather than "Wall.Pset.Height".
                if (!IsRoot) return GetRoot().Name + "." + Name;
                else return Name;
            }
        }

        /// <summary>
        /// Возвращает корневой MatchObject
        /// </summary>
        /// <returns></returns>
        public MatchObject<T> GetRoot()
        {
            MatchObject<T> result = this;
            // Walks up through Parent until it reaches a RootObject; a property tree that is not
            // attached to a root ends with null and throws.
            while (result != null && result.MatchObjectType != MatchObjectType.RootObject)
            {
                result = result.Parent;
            }
            if (result == null) throw new InvalidOperationException("У MatchObject'а должен быть корень.");
            return result;
        }

        private bool IsRoot
        {
            get
            {
                return MatchObjectType == MatchObjectType.RootObject;
            }
        }

        /// <summary>
        /// Добавляет новое значение, по которому может быть найден IFC-объект с этим значением определённого свойства
        /// </summary>
        /// <param name="value">Новое значение</param>
        public void AddValue(string value)
        {
            // Null and empty strings are silently dropped, so Values never contains them.
            if (!string.IsNullOrEmpty(value)) values.Add(value);
        }

        /// <summary>
        /// Возвращает true, если MatchObject уже сопоставлен с определенным объектом сопоставления
        /// </summary>
        /// <param name="matchObject">Объект сопоставления</param>
        /// <returns></returns>
        public bool MatchesObject(MatchObject<T> matchObject)
        {
            return matchedObjects.Contains(matchObject);
        }

        /// <summary>
        /// Отменяет сопоставление с определённым объектом сопоставления, если оно существовало, и обновляет текущее состояние объекта
        /// </summary>
        /// <param name="value">Отменяемое сопоставление</param>
        /// <returns></returns>
        public bool RemoveMatchedObject(MatchObject<T> value)
        {
            // Null is not a match, so it returns false without raising any event.
            if (value == null) return false;
            if (MatchesObject(value))
            {
                var ea = new RemoveMatchObjectCancelEventArgs<T>(this, value);
                // Handlers can veto the removal through Cancel; when they do, nothing has changed
                // yet and false is returned.
                OnMatchRemoving(this, ea);
                if (ea.Cancel) return false;
                matchedObjects.Remove(value);
                // As in AddMatchedObject, the counter of a Property-type parent is lowered too.
                if (!IsRoot && Parent.MatchObjectType == MatchObjectType.Property) Parent.MatchedPropertiesCount--;
                if (!IsRoot) GetRoot().MatchedPropertiesCount--;
                if (matchedObjects.Count == 0)
                {
                    // The object goes back to its default state only when its last match is
                    // removed; a one-to-many object with other matches keeps its state.
                    SetState(DefaultState);
                }
                // The reverse call undoes the other side of the link; it ends because
                // MatchesObject(this) is already false there once the other side is removed.
                value.RemoveMatchedObject(this);
                if (!IsRoot && Parent.MatchObjectType == MatchObjectType.Property) Parent.OnPropertyMatchRemoved(Parent, new MatchObjectChangeEventArgs<T>(this, value));
                if (!IsRoot) GetRoot().OnPropertyMatchRemoved(GetRoot(), new MatchObjectChangeEventArgs<T>(this, value));
                OnMatchRemoved(this, new MatchObjectChangeEventArgs<T>(this, value));
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Очищает сопоставления объекта, если он имеет статус Match, то сбрасыватеся в состояние по-молчанию. Если объект объект - корень, то сопоставления свойств объекта тоже отменяются
        /// </summary>
        public void ClearMatchedObjects()
        {
            ClearMatchedObjects(MatchObjectType != MatchObjectType.Property);
        }

        private void ClearMatchedObjects(bool withProperties)
        {
            // The loop runs backwards because each call removes an item from matchedObjects; a
            // cancelled removal just leaves that entry in place.
            for (int i = matchedObjects.Count - 1; i >= 0; i--)
            {
                RemoveMatchedObject(matchedObjects[i]);
            }
            // A root clears all its properties too, those in sets and under other properties
            // included, and a property set, never matched itself, its own.
            if (withProperties)
                foreach (MatchObject<T> item in Properties) item.ClearMatchedObjects(true);
        }

        /// <summary>
        /// Добавляет сопоставление с определённым объектом сопоставлением, если это возможно, и обновляет текущее состояние объекта
        /// </summary>
        /// <param name="value">Новое сопоставление</param>
        public void AddMatchedObject(MatchObject<T> value)
        {
            if (value == null) return;
            // A second call with the same object does nothing, which also stops the mutual call on
            // the other side from recursing forever.
            if (MatchesObject(value)) return;
            // Property sets only group properties and can never be matched themselves.
            if (MatchObjectType == MatchObjectType.PropertySet) throw new ApplicationException("Попытка сопоставления с PropertySet'ом объекта");
            if (MatchType == MatchType.OneToOne)
                if (matchedObjects.Count > 0) throw new ApplicationException("Попытка сопоставления не свойства с несколькими объектами");
            // A one-to-one other side that holds another match is refused here, before this side
            // changes, as its reverse call would refuse it.
            if (value.MatchType == MatchType.OneToOne && value.matchedObjects.Count > 0 && !value.MatchesObject(this)) throw new ApplicationException("Попытка сопоставления не свойства с несколькими объектами");
            // Both sides must be of the same kind: root with root, property with property.
            if (value.MatchObjectType != MatchObjectType) throw new ApplicationException("Попытка сопоставить объект и свойство объекта или выполнить другое недопустимое сопоставление");

            // The match is recorded before the reverse call so that the other side's MatchesObject
            // check sees it and returns.
            matchedObjects.Add(value);
            if (!IsRoot)
            {
                // This counter is raised only when the parent is itself a Property; a parent of
                // type PropertySet is skipped and only the root is counted.
                if (Parent.MatchObjectType == MatchObjectType.Property)
                {
                    Parent.MatchedPropertiesCount++;
                    Parent.OnPropertyMatchAdded(Parent, new MatchObjectChangeEventArgs<T>(this, value));
                }
                GetRoot().MatchedPropertiesCount++;
                GetRoot().OnPropertyMatchAdded(GetRoot(), new MatchObjectChangeEventArgs<T>(this, value));
            }
            // This makes the link two-way; the other side runs the same counting and raises its
            // own events.
            value.AddMatchedObject(this);

            // Example: a root with 3 properties of which 2 are matched becomes
            // PartiallyMatchedNode; a property with no sub-properties has 0 == 0 and becomes
            // Matched.
            if (MatchedPropertiesCount == Properties.Count)
                SetState(MatchState.Matched);
            else if (MatchedPropertiesCount == 0)
                SetState(DefaultState);
            else
                SetState(MatchState.PartiallyMatchedNode);
            OnMatchAdded(this, new MatchObjectChangeEventArgs<T>(this, value));
        }

        /// <summary>
        /// Возвращает свойство сопоставляемого объекта с указанным именем и (если задано) именем набора свойств объекта. Если заданное свойство не найдено - возвращается null
        /// </summary>
        /// <param name="propertyName">Имя свойства объекта</param>
        /// <param name="propertySetName">Имя набора свойств объекта (опционально)</param>
        /// <returns></returns>
        public MatchObject<T> FindProperty(string propertyName, string propertySetName)
        {
            if (!string.IsNullOrEmpty(propertySetName))
            {
                // With a set name given, the search goes only into that set, and a missing set
                // gives null rather than falling back to the direct properties.
                var propertySet = Properties.FirstOrDefault(o => o.MatchObjectType == MatchObjectType.PropertySet && o.Name == propertySetName);
                if (propertySet != null) return propertySet.FindProperty(propertyName, null);
                else return null;
            }
            else return Properties.FirstOrDefault(o => o.MatchObjectType == MatchObjectType.Property && o.Name == propertyName);
        }

        /// <summary>
        /// Вызывает событие MatchRemoved
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnMatchRemoved(object sender, MatchObjectChangeEventArgs<T> e)
        {
            MatchRemoved?.Invoke(sender, e);
        }

        /// <summary>
        /// Вызывает событие MatchRemoving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnMatchRemoving(object sender, RemoveMatchObjectCancelEventArgs<T> e)
        {
            MatchRemoving?.Invoke(sender, e);
        }

        /// <summary>
        /// Вызывает событие PropertyMatchAdded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnPropertyMatchAdded(object sender, MatchObjectChangeEventArgs<T> e)
        {
            PropertyMatchAdded?.Invoke(sender, e);
        }

        /// <summary>
        /// Вызывает событие MatchAdded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnMatchAdded(object sender, MatchObjectChangeEventArgs<T> e)
        {
            MatchAdded?.Invoke(sender, e);
        }

        /// <summary>
        /// Вызывает событие PropertyMatchRemoved
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnPropertyMatchRemoved(object sender, MatchObjectChangeEventArgs<T> e)
        {
            PropertyMatchRemoved?.Invoke(sender, e);
        }

        /// <summary>
        /// Вызывает событие MatchStateChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnMatchStateChanged(object sender, MatchStateChangedEventArgs e)
        {
            MatchStateChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Возвращает строковое представление объекта сопоставления - его имя или первое попавшееся значение
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string result = "";
            // A null Name falls back to the first value and then to the type name; an empty Name
            // is still returned as it is.
            if (Name != null) result = Name;
            else if (values.Count > 0) result = values[0];
            else result = MatchObjectType.ToString();
            return result;
        }

        private bool AllSiblingsAre(MatchState state)
        {
            // A root has no siblings, so the check is always true for it.
            if (IsRoot) return true;
            else
            {
                bool result = true;
                foreach (MatchObject<T> item in parent.Properties)
                {
                    // Siblings in DontNeedMatch never block the check; this object is one of the
                    // items checked.
                    if (item.State != state && item.State != MatchState.DontNeedMatch)
                    {
                        result = false;
                        break;
                    }
                }
                return result;
            }
        }

        private void SetState(MatchState state)
        {
            // Setting the same state again does nothing and raises no event, which also stops
            // upward propagation there.
            if (this.state != state)
            {
                // The old state is captured before the field is overwritten so the event reports
                // both values.
                MatchStateChangedEventArgs ea = new MatchStateChangedEventArgs(this.state, state);
                this.state = state;
                switch (state)
                {
                    case MatchState.Matched:
                        if (parent != null)
                        {
                            // The parent becomes Matched only if it has its own matches; otherwise
                            // fully matched children only make it partial.
                            if (AllSiblingsAre(MatchState.Matched))
                            {
                                if (parent.MatchedObjects.Count > 0)
                                    parent.SetState(MatchState.Matched);
                                else
                                    parent.SetState(MatchState.PartiallyMatchedNode);
                            }
                            else
                                parent.SetState(MatchState.PartiallyMatchedNode);
                        }
                        break;
                    case MatchState.PartiallyMatchedNode:
                        if (parent != null)
                        {
                            // Any partial child makes every ancestor partial.
                            parent.SetState(MatchState.PartiallyMatchedNode);
                        }
                        break;
                    case MatchState.Unmatched:
                        if (parent != null)
                        {
                            if (AllSiblingsAre(MatchState.Unmatched))
                                parent.SetState(DefaultState);
                            else
                                parent.SetState(MatchState.PartiallyMatchedNode);
                        }
                        break;
                    case MatchState.DontNeedMatch:
                        if (parent != null)
                        {
                            // Otherwise the parent keeps its current state.
                            if (AllSiblingsAre(MatchState.DontNeedMatch)) parent.SetState(MatchState.DontNeedMatch);
                        }
                        break;
                    default:
                        // Unknown enum values are rejected after the field has already been
                        // assigned, so the new state stays stored but no event is raised.
                        throw new ApplicationException("Попытка установить недопустимое состояние объекта");
                }
                // The event is raised after ancestors have been updated, so handlers of this
                // object see parent states that are already changed.
                OnMatchStateChanged(this, ea);
            }
        }

        /// <summary>
        /// Коллекция свойств сопоставляемого объекта
        /// </summary>
        public class MatchObjectPropertyCollection : System.Collections.CollectionBase, IEnumerable<MatchObject<T>>
        {
            private MatchObject<T> owner;
            internal MatchObjectPropertyCollection(MatchObject<T> owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Добавляет новое свойство объекта сопоставления в коллекцию таких свойств, указывая объект сопоставления, на который ссылается это свойство
            /// </summary>
            /// <param name="property">Свойство сопоставляемого объекта</param>
            public MatchObject<T> Add(MatchObject<T> property)
            {
                // Parent is set before insertion; an object added to a second collection takes
                // that owner as its new Parent.
                property.Parent = owner;
                List.Add(property);
                return property;
            }

            /// <summary>
            /// Добавляет новое свойство объекта сопоставления в коллекцию таких свойств, создавая объект для сопоставления
            /// </summary>
            /// <param name="name">Имя свойства</param>
            /// <param name="associatedObject">Объект конструкции, соответствующий свойству</param>
            /// <param name="matchType">Тип сопоставления</param>
            public MatchObject<T> Add(string name, T associatedObject = default(T), MatchType matchType = MatchType.OneToOne)
            {
                // Properties are only allowed on roots and property sets, so a Property never has
                // children created through this overload.
                switch (owner.MatchObjectType)
                {
                    case MatchObjectType.RootObject:
                    case MatchObjectType.PropertySet:
                        break;
                    default:
                        throw new InvalidOperationException("Можно добавлять свойства только в MatchObject'ы типа RootObject или PropertySet.");
                }
                // The new property takes its default state from the owner and has no values.
                var p = new MatchObject<T>(name, owner.DefaultState, null, associatedObject, MatchObjectType.Property);
                p.MatchType = matchType;
                return Add(p);
            }

            /// <summary>
            /// Возвращает перечислитель свойств объекта сопоставления
            /// </summary>
            /// <returns></returns>
            public new IEnumerator<MatchObject<T>> GetEnumerator()
            {
                foreach (object item in List)
                {
                    // Null entries in the underlying list are skipped, so counting through this
                    // enumerator can give fewer items than Count.
                    if (item != null) yield return (MatchObject<T>)item;
                }
            }
        }
    }
}
