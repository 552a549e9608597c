using System;
using UnityEngine;

namespace SplineArtist
{
    [ExecuteInEditMode]
    [AddComponentMenu("")]
    public class SplineExtension : MonoBehaviour
    {
        public static readonly string[] updateFlagLabels =
        {
            "On Spline Rebuild",
            "Every Frame",
            "On Inspector Change",
            "On Awake"
        };

        [Flags]
        public enum UpdateFlags
        {
            /// <summary>
            /// Each value is a bit position, not a mask: FlagEnabled tests 1 &lt;&lt; value.
            /// OnSplineRebuild is bit 0 and OnAwake is bit 3.
            /// </summary>
            OnSplineRebuild = 0,
            EveryFrame = 1,
            OnInspectorChange = 2,
            OnAwake = 3,
        }

        [Tooltip("Controls when the script should update:\n\n" +
        "Nothing: Either through the update button, or through external scripts by calling UpdateExtension()\n\n" +
        "On Spline Rebuild: Whenever the spline is modified\n\n" +
        "Every Frame: Executed in the spline's Update loop\n\n" +
        "On Inspector Change: Whenever an inspector parameter is changed (Editor only)\n\n" +
        "On Awake: Updates once when Awake() is called. For example, when a level is loaded")]
        [SerializeField]
        [Attributes.UpdateFlags]
        public UpdateFlags updateFlags = (UpdateFlags)5;

        [Attributes.Spline]
        public Spline spline;

        [HideInInspector]
        public bool disableOnValidate = false;

        public bool FlagEnabled(UpdateFlags flag)
        {
            return ((1 << (int)flag) & (int)updateFlags) != 0;
        }

        public bool isActive
        {
            get
            {
                return gameObject.activeInHierarchy && enabled;
            }
        }

        /// <summary>
        /// Called when a spline has been updated, but after the spline has finished its update passes
        /// Invokes UpdateExtension()
        /// </summary>
        public virtual void OnSplineRebuild()
        {
            if (FlagEnabled(UpdateFlags.OnSplineRebuild) && isActive)
                UpdateExtension();
        }

        /// <summary>
        /// Called every frame (Update) after the parent spline's update has completed
        /// Invokes UpdateExtension()
        /// </summary>
        public virtual void OnSplineUpdate()
        {
            if (FlagEnabled(UpdateFlags.EveryFrame) && isActive)
                UpdateExtension();
        }

        /// <summary>
        /// Called manually or whenever a spline is rebuilt, for an update. Do not create spline references here
        /// </summary>
        public virtual void UpdateExtension()
        {
            // Overrides call this first, so the extension registers with its spline before doing
            // any work, and the override then returns if there is no spline.
            ConnectToSpline(true);
            
            if (!spline)
            {
                
                return;
            }
        }

        /// <summary>
        /// Called when the Component is loaded, but does not create spline references
        /// </summary>
        public virtual void OnEnable()
        {
            this.ConnectToSpline(true);
        }

        /// <summary>
        /// Sent by the engine when the component is loaded. Invokes OnAwake()
        /// </summary>
        private void Awake()
        {
            OnAwake();
        }

        /// <summary>
        /// Called when the Runtime is starting
        /// </summary>
        public virtual void OnAwake()
        {
            if (FlagEnabled(UpdateFlags.OnAwake) && isActive)
                UpdateExtension();
        }

        /// <summary>
        /// Called at the end of a frame, or when the component is disabled. Destroys spline references
        /// </summary>
        public virtual void OnDisable()
        {
            this.ConnectToSpline(false);
        }
        
        /// <summary>
        /// Called when the Inspector for this Component has been modified. Reestablishes spline references (OnEnable) if necessary, 
        /// and invokes OnInspectorChange()
        /// </summary>
        public virtual void OnValidate()
        {
            // This re-registers if the inspector assigned a spline that does not yet list this
            // extension.
            if (this.spline && !this.spline.Extensions.Contains(this))
            {
                this.ConnectToSpline(true);
            }

            // When disableOnValidate is set, inspector edits never trigger an update, although
            // registration above still happens.
            if (disableOnValidate)
                return;

            this.OnInspectorChange();
        }

        /// <summary>
        /// Called when the Inspector has been modified. Updates the Extension usign UpdateExtension()
        /// </summary>
        public virtual void OnInspectorChange()
        {
            if (FlagEnabled(UpdateFlags.OnInspectorChange) && isActive)
                UpdateExtension();
        }

        /// <summary>
        /// Connects/Dsiconnects to the spline reference.
        /// NOTE: OnEnable is also called on prefab's when they're copied, even if not active in the scene yet, causing references to break
        /// </summary>
        /// <param name="connect"></param>
        protected virtual void ConnectToSpline(bool connect)
        {
            //Ignore if Prefab (not on scene)
            if (connect && spline == null)
            {
                // With no spline assigned, nothing can be connected anyway. The scene check only
                // exits early for objects in a named scene.
                if (gameObject.scene.name != "Null")
                    return;
            }

            //Avoid NREs
            if (spline != null)
            {
                // Registration and removal both go through the spline's list, which ignores
                // duplicates on add.
                if (connect)
                    spline.AddExtension(this);
                else
                    spline.RemoveExtension(this);
            }
        }
    }
}
