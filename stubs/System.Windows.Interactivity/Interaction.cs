// Replacement of System.Windows.Interactivity (stand-in; no registry serves it here): behaviors
// attached to an element through the Interaction.Behaviors attached collection. Only the members
// the viewer calls.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject theObject)
        {
            AssociatedObject = theObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    /// <summary>
    /// The behaviors of one element: each is attached to it when added and detached when removed.
    /// </summary>
    public class BehaviorCollection : Collection<Behavior>
    {
        readonly DependencyObject mOwner;

        internal BehaviorCollection(DependencyObject theOwner)
        {
            mOwner = theOwner;
        }

        protected override void InsertItem(int theIndex, Behavior theBehavior)
        {
            base.InsertItem(theIndex, theBehavior);
            theBehavior.Attach(mOwner);
        }

        protected override void SetItem(int theIndex, Behavior theBehavior)
        {
            this[theIndex].Detach();
            base.SetItem(theIndex, theBehavior);
            theBehavior.Attach(mOwner);
        }

        protected override void RemoveItem(int theIndex)
        {
            this[theIndex].Detach();
            base.RemoveItem(theIndex);
        }

        protected override void ClearItems()
        {
            foreach (Behavior aBehavior in this) { aBehavior.Detach(); }
            base.ClearItems();
        }
    }

    public static class Interaction
    {
        static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// The element's behaviors, made empty on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject theObject)
        {
            BehaviorCollection aCollection = (BehaviorCollection)theObject.GetValue(BehaviorsProperty);
            if (aCollection == null)
            {
                aCollection = new BehaviorCollection(theObject);
                theObject.SetValue(BehaviorsProperty, aCollection);
            }
            return aCollection;
        }
    }
}
