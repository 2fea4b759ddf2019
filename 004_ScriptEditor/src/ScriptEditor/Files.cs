using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows;

namespace ScriptEditor
{
	public class Files: ObservableCollection<FileProperties>
	{
		public Files()
		{

		}

		/// <summary>
		/// Returns Count-1, which is the new item's index when it was added. An item that
		/// FileProperties equality already finds is not added twice.
		/// </summary>
		public int Add( string fileName, ImageSource img, System.Windows.Media.Color color, FontStyle style, FontWeight weight, string filePath, EditorBox editor, bool bSaved, ContextMenu menu )
		{
			FileProperties file = new FileProperties( fileName, img, color, style, weight, filePath, editor, bSaved, menu );

			if( !this.Contains( file ) )
				this.Add( file );

			return this.Count-1;
		}

		public void RemoveAt( int index )
		{
			this.RemoveItem( index );
		}

		/// <summary>
		/// Uses a culture-sensitive, case-sensitive comparison of paths. Entries without a path
		/// never match.
		/// </summary>
		public bool ContainsFile( string file )
		{
			for( int i = 0; i < this.Count; i++ )
			{
				if( this[i].FilePath != null && this[i].FilePath.CompareTo( file ) == 0 )
					return true;
			}

			return false;
		}

		/// <summary>
		/// True only for exactly one .tmc file, whose path is put in filePath. Zero or several give
		/// false and a null path.
		/// </summary>
		public bool ContainsOneCodeFile( out string filePath )
		{
			bool bFoundOne = false;
			filePath = null;

			for( int i = 0; i < this.Count; i++ )
			{
				// find out if the file contained is a code file and count
				// don't count new unsaved files, so need to be saved
				string extension = Path.GetExtension( this[ i ].FilePath );
				if( extension == ".tmc" )
				{
					// return false if more than one code file
					// is contained in the project
					if( bFoundOne )
					{
						filePath = null;
						return false;
					}

					bFoundOne = true;
					filePath = this[ i ].FilePath;
				}
			}

			return bFoundOne;
		}
	}
}
