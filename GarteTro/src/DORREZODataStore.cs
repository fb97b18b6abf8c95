using System;
using System.Collections.Generic;
using System.Windows;

namespace GarteTro
{
    /// <summary>
    /// Class which persistently stores values list labs 
    /// </summary>
    [Serializable]
    public class DORREZODataStore
    {
        public List<LabQuest> MyLabList;
        public Rect MainWindowBounds;
        public Rect MainWindowRestoreBounds;
        public bool Maximized;

        /// <summary>
        /// Serializers that create an empty instance before filling the public fields need this
        /// constructor.
        /// </summary>
        public DORREZODataStore() {}        
    }
}
