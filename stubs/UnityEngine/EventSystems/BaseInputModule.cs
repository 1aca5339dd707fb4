// Stands in for the Unity engine's UI: BaseInputModule, the base of the input modules.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { EventSystem found; TryGetComponent(out found); return found; } }

        public abstract void Process();
        public virtual void UpdateModule() { }
        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
    }
}
