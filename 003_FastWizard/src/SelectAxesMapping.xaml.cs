/*
 * A WPF control that maps each controller's physical axes onto a shared list of virtual axes. The
 * constructor fills that list, then creates one mapping element per connected controller and
 * caches it by serial number. InitializeCustomization then shows the cached elements for the
 * selected controllers that report axes. Element selections from a child are passed on through
 * RaiseHidElementSelectedEvent. A child's reset request is raised again as this control's bubbling
 * ResetMapping event.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FastWizard
{
	public partial class SelectAxesMapping : HidElementHandlerUserControl
	{
		public SelectAxesMapping()
		{
			InitializeComponent();
			BuildVirtualAxes();
			InitializeAxesElements();
		}

		public void InitializeAxesElements()
		{
			AxesMappingElement ame;

			foreach (HIDController hidController in Parameters.Controllers.Devices)
			{
				ame = new AxesMappingElement();
				ame.VirtualAxes = _virtualAxes;
				ame.AssociatedDevice = hidController;
				ame.Margin = new Thickness(0, 0, 0, 5);
				ame.VerticalAlignment = VerticalAlignment.Top;
				ame.ResetMapping += elem_ResetMapping;
				ame.RaiseElement += elem_RaiseElement;

				// Dictionary.Add throws if two controllers share a serial number, or if this
				// method runs again without clearing the cache.
				CachedElementsDict.Add(hidController.SerialNo, ame);
			}
		}

		public Dictionary<uint, AxesMappingElement> CachedElementsDict = new Dictionary<uint,AxesMappingElement>();
        public AxesMappingElement GetAxesElement(HIDController controller)
        {
            if (CachedElementsDict.Keys.Count == 0)
                return new AxesMappingElement();
            // An uncached controller gets a new element that has no event handlers attached.
            if (!CachedElementsDict.ContainsKey(controller.SerialNo))
                return new AxesMappingElement();
            return CachedElementsDict[controller.SerialNo];
        }
		HidEventList _virtualAxes = new HidEventList();
		public HidEventList VirtualAxes
		{
			get { return _virtualAxes; }
			// A null value throws here, because CloneListAndEvents is called on it.
			set { _virtualAxes = value.CloneListAndEvents(); }
		}

		public void Clear()
		{
			_virtualAxes.Clear();

			// The foreach cast throws if the grid holds any child that is not an
			// AxesMappingElement.
			foreach (AxesMappingElement ame in GridMapping.Children)
			{
				ame.Clear();
			}
			GridMapping.Children.Clear();
		}

		public void BuildVirtualAxes()
		{
			VirtualAxes.Clear();
			// The list holds 11 entries: a default HidEvent at index 0, then game axes 0–7, then
			// mouse axes 0 and 1.
			VirtualAxes.Add(new HidEvent());
			for (uint axisNo = 0; axisNo < 8; axisNo++)
			{
				VirtualAxes.Add(new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Axis, axisNo));
			}
			VirtualAxes.Add(new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Axis, 0));
			VirtualAxes.Add(new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Axis, 1));

		}

		public void InitializeCustomization()
		{
			GridMapping.Children.Clear();

			AxesMappingElement ame;
			foreach (HIDController hidController in Parameters.Project.SelectedDevices)
			{
				if (hidController.HidCapabilitiesAxes.Count > 0)
				{
                    ame = GetAxesElement(hidController);
                    ame.InitCustomElement(hidController);
					GridMapping.Children.Add(ame);
				}
			}
			// Setting one row per added element lays each shown device on its own line.
			GridMapping.Rows = GridMapping.Children.Count;

		}

		private void elem_RaiseElement(object sender, HidElementSelectedEventArgs e)
		{
			RaiseHidElementSelectedEvent(e.KeyEvent, e.KeyCommand);
		}


		private void elem_ResetMapping(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(ResetMappingEvent));
		}
		public static RoutedEvent ResetMappingEvent = EventManager.RegisterRoutedEvent("ResetMapping", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectAxesMapping));
		public event RoutedEventHandler ResetMapping
		{
			add { AddHandler(ResetMappingEvent, value); }
			remove { RemoveHandler(ResetMappingEvent, value); }
		}


	}
}
