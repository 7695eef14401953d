/*
 * Records a value set through a property grid on a group of shapes: UnExecute sets the property
 * named by the grid item back to the old value on each shape, and Execute sets the new one again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace FenmeRen.Command
{
    public class PropertyChangeCommand : ICommand
    {
        private readonly List<GraphicShape> _graphicsList;
        private readonly string _propertyName;
        private readonly object _oldValue;
        private readonly object _newValue;

        public PropertyChangeCommand(List<GraphicShape> graphicsList, GridItem itemChanged, object oldVal)
        {
            _graphicsList = new List<GraphicShape>(graphicsList);
            _propertyName = itemChanged.PropertyDescriptor.Name;
            _oldValue = oldVal;
            _newValue = itemChanged.Value;
            LayOutAgain();
        }

        public void Execute()
        {
            SetValue(_newValue);
        }

        public void UnExecute()
        {
            SetValue(_oldValue);
        }

        private void SetValue(object value)
        {
            foreach (GraphicShape item in _graphicsList)
            {
                PropertyDescriptor property = TypeDescriptor.GetProperties(item)[_propertyName];
                if (property != null)
                    property.SetValue(item, value);
            }
            LayOutAgain();
        }

        /// <summary>
        /// A new X or Y raises justcreated, as a new Data does, so that a text or a code lays its
        /// box out again from it; otherwise its next drawing takes the position back from the old
        /// box.
        /// </summary>
        private void LayOutAgain()
        {
            if (_propertyName == "X" || _propertyName == "Y")
                foreach (GraphicShape item in _graphicsList)
                    item.Justcreated = true;
        }
    }
}
