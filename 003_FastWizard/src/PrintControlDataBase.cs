using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using System.Resources;
using FastBasic;

namespace FastWizard
{
	/// <summary> Used as a base class for force control layout bulding.
	/// </summary>
	public class PrintControlDataBase : UserControl
	{
		protected List<Grid> ListLayerGrids;
		protected List<Border> ListPressBorders, ListReleaseBorders;
		/// <summary>
		/// Index 0 holds the press borders and index 1 the release borders, filled by
		/// InitBaseControl().
		/// </summary>
		protected List<Border>[] ListBorders = new List<Border>[2];	// Array for simplified access of press and release Borders

		private bool _hasText;
		protected HidLayerKeyList[] ControlLayers;

		public PrintControlDataBase()
		{
			// Set control elements that should be printed with each layer
			ControlLayers = new HidLayerKeyList[12];
			// Each of the 12 entries lists the layers whose controls print together; entry 0 holds
			// all five layers.
			for (int i = 0; i < ControlLayers.Length; i++)
			{
				ControlLayers[i] = new HidLayerKeyList();
			}

			// Invisible controls and those that should be printed on all layers:
			ControlLayers[0].Add(HidLayer.enLayers.I);
			ControlLayers[0].Add(HidLayer.enLayers.O);
			ControlLayers[0].Add(HidLayer.enLayers.U);
			ControlLayers[0].Add(HidLayer.enLayers.M);
			ControlLayers[0].Add(HidLayer.enLayers.D);

			// Click I shift
			ControlLayers[1].Add(HidLayer.enLayers.I);
			ControlLayers[1].Add(HidLayer.enLayers.U);
			ControlLayers[1].Add(HidLayer.enLayers.M);
			ControlLayers[1].Add(HidLayer.enLayers.D);

			// Click O shift
			ControlLayers[2].Add(HidLayer.enLayers.O);
			ControlLayers[2].Add(HidLayer.enLayers.U);
			ControlLayers[2].Add(HidLayer.enLayers.M);
			ControlLayers[2].Add(HidLayer.enLayers.D);

			// Click U
			ControlLayers[3].Add(HidLayer.enLayers.U);
			ControlLayers[3].Add(HidLayer.enLayers.I);
			ControlLayers[3].Add(HidLayer.enLayers.O);

			// Click M
			ControlLayers[4].Add(HidLayer.enLayers.M);
			ControlLayers[4].Add(HidLayer.enLayers.I);
			ControlLayers[4].Add(HidLayer.enLayers.O);

			// Click D
			ControlLayers[5].Add(HidLayer.enLayers.D);
			ControlLayers[5].Add(HidLayer.enLayers.I);
			ControlLayers[5].Add(HidLayer.enLayers.O);

			// Click U shift
			ControlLayers[6].Add(HidLayer.enLayers.I);
			ControlLayers[6].Add(HidLayer.enLayers.U);

			// Click M shift
			ControlLayers[7].Add(HidLayer.enLayers.I);
			ControlLayers[7].Add(HidLayer.enLayers.M);

			// Click D shift
			ControlLayers[8].Add(HidLayer.enLayers.I);
			ControlLayers[8].Add(HidLayer.enLayers.D);

			// Click U shift
			ControlLayers[9].Add(HidLayer.enLayers.O);
			ControlLayers[9].Add(HidLayer.enLayers.U);

			// Click M shift
			ControlLayers[10].Add(HidLayer.enLayers.O);
			ControlLayers[10].Add(HidLayer.enLayers.M);

			// Click D shift
			ControlLayers[11].Add(HidLayer.enLayers.O);
			ControlLayers[11].Add(HidLayer.enLayers.D);
		}

		/// <summary> Initializes base control to operate. Call this from the constructor of derived classes
		/// </summary>
		protected void InitBaseControl()
		{
			// Copies the list references as they are at call time. Derived classes must assign
			// ListPressBorders and ListReleaseBorders first, or both slots stay null.
			ListBorders[0] = ListPressBorders;
			ListBorders[1] = ListReleaseBorders;
		}

		/// <summary> Wrapper method for setting text within a Border and TextBlock
		/// </summary>
		/// <param name="element"></param>
		/// <param name="strText"></param>
		protected void SetText(Border element, string strText)
		{
			TextBlock textBlock = element.Child as TextBlock;
			// A Border without a TextBlock child is left unchanged.
			if (textBlock == null)
				return;

			textBlock.Text = strText;
		}

		/// <summary> Wrapper method for getting text within a TextBlock within a Border
		/// </summary>
		/// <param name="element"></param>
		/// <returns></returns>
		protected string GetText(Border element)
		{
			TextBlock textBlock = element.Child as TextBlock;
			if (textBlock == null)
				return null;

			return textBlock.Text;
		}

		/// <summary> Wrapper method for getting the TextBlock used for printing text within the Border GUI element
		/// </summary>
		/// <param name="element"></param>
		/// <returns></returns>
		protected TextBlock GetTextElement(Border element)
		{
			TextBlock textBlock = element.Child as TextBlock;
			if (textBlock == null)
				return new TextBlock();

			return textBlock;
		}
		public bool HasText
		{
			get { return _hasText; }
			protected set { _hasText = value; }
		}
	}
}
