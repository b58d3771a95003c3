using System;
using System.Collections.Generic;
using evranex.com.magic.interfaces;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// Registry of the objects that actions (e.g. a notification's) are dispatched to, by entity name
    /// ("Product", "Assignment", "Assessment" ...); names match whatever their case, so a
    /// notification's category ("assignment", "ASSIGNMENT") finds its object.
    /// </summary>
    public class ActionableObjectManager
    {
        private static ActionableObjectManager _objInstance;
        private Dictionary<string, IActionableObject> _dictActionableObjects = new Dictionary<string, IActionableObject>(StringComparer.OrdinalIgnoreCase);

        private ActionableObjectManager()
        {
        }

        public static ActionableObjectManager Instance
        {
            get
            {
                if (_objInstance == null)
                    _objInstance = new ActionableObjectManager();
                return _objInstance;
            }
        }

        /// <summary>
        /// Registers the object for the entity name; a later registration under the same name replaces it.
        /// </summary>
        public void Register(string strKey, IActionableObject objActionableObject)
        {
            _dictActionableObjects[strKey] = objActionableObject;
        }

        /// <summary>
        /// Returns the object registered for the entity name, or null.
        /// </summary>
        public IActionableObject GetActionableObject(string strKey)
        {
            IActionableObject objActionableObject = null;
            _dictActionableObjects.TryGetValue(strKey, out objActionableObject);
            return objActionableObject;
        }
    }
}
