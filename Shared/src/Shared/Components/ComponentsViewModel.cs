/*
 * Keeps an observable list of ECU rows in step with each ECU list it is handed, and turns the
 * chosen row into a details text. AddOrRemoveComponents matches rows to ECUs by source and
 * protocol. It drops rows whose ECU is gone, adds new ones and replaces changed ones.
 * SetSelectedComponent writes the details text to ComponentInfo, which raises PropertyChanged for
 * a bound view.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Service.Data;
using Service.Properties;

namespace Shared.Components
{
    /// <summary>
    /// The ECUs of the open connection and the details of the one selected.
    /// </summary>
    public class ComponentsViewModel : INotifyPropertyChanged
    {
        private string _componentInfo = Resources.ComponentInfoDefault;

        public ObservableCollection<ComponentModel> Components { get; } = new ObservableCollection<ComponentModel>();

        public string ComponentInfo
        {
            get => _componentInfo;
            set
            {
                _componentInfo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Adds the new ECUs, updates the known ones and removes those no longer reported.
        /// </summary>
        public void AddOrRemoveComponents(List<ECU> ecus)
        {
            // Walks backward so that RemoveAt does not shift the indices still to be visited.
            for (int i = Components.Count - 1; i >= 0; i--)
            {
                if (!ecus.Any(ecu => IsSame(Components[i], ecu)))
                {
                    Components.RemoveAt(i);
                }
            }

            foreach (ECU ecu in ecus)
            {
                var updated = new ComponentModel(ecu);
                // If the list holds two ECUs with the same source and protocol, the second finds
                // the row the first produced, so the last of them wins.
                int index = Components.ToList().FindIndex(component => IsSame(component, ecu));
                if (index < 0)
                {
                    Components.Add(updated);
                }
                else if (Describe(Components[index]) != Describe(updated))
                {
                    // Rows whose values did not change stay, so the grid keeps its selection.
                    Components[index] = updated;
                }
            }
        }

        public void SetSelectedComponent(ComponentModel component)
        {
            ComponentInfo = Describe(component);
        }

        /// <summary>
        /// The same formatted text fills the details pane and serves as the change test, so
        /// comparing two texts compares every shown field at once.
        /// </summary>
        private static string Describe(ComponentModel component)
        {
            return string.Format(Resources.ComponentInfoFormat, component.Name, component.Source, component.Make,
                component.Model, component.SerialNumber, component.SoftwareVersion, component.VIN, component.VehicleMake);
        }

        /// <summary>
        /// Identity is source plus protocol, so the same source reported on two protocols gives two
        /// rows.
        /// </summary>
        private static bool IsSame(ComponentModel component, ECU ecu)
        {
            return component.Source == ecu.Source && component.Protocol == ecu.Protocol;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
