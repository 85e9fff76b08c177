/*
 * Reads a JSON file of sticker letters for each face and copies them into a 1-based array of 54
 * facelets. It then turns that array into corner and edge permutation and orientation, and passes
 * the resulting State to a solver. CubicSolver performs the file read and array layout, calls
 * GetState, and leaves the move string in SolverCode. The returned string is empty on success and
 * otherwise holds an error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using OpenCvSharp;
using Codeplex.Data;

namespace CubicSolver
{
	public class CaptureConvert
	{
		public string SolverCode { get; private set; }

		// Corner Index --[0-7]
		readonly Tuple<string, int[]>[] Corners = {
			new Tuple<string, int[]>( "ULB", new[]{ 46, 28, 21 } ),
			new Tuple<string, int[]>( "UBR", new[]{ 48, 19, 12 } ),
			new Tuple<string, int[]>( "URF", new[]{ 54, 10, 3 } ),
			new Tuple<string, int[]>( "UFL", new[]{ 52, 1, 30 } ),
			new Tuple<string, int[]>( "DBL", new[]{ 43, 27, 34 } ),
			new Tuple<string, int[]>( "DRB", new[]{ 45, 18, 25 } ),
			new Tuple<string, int[]>( "DFR", new[]{ 39, 9, 16 } ),
			new Tuple<string, int[]>( "DLF", new[]{ 37, 36, 7 } )
		};

		// Edge Index --[0-11]
		readonly Tuple<string, int[]>[] Edges = {
			new Tuple<string, int[]>( "BL", new[]{ 24, 31 } ),
			new Tuple<string, int[]>( "BR", new[]{ 22, 15 } ),
			new Tuple<string, int[]>( "FR", new[]{  6, 13 } ),
			new Tuple<string, int[]>( "FL", new[]{  4, 33 } ),
			new Tuple<string, int[]>( "UB", new[]{ 47, 20 } ),
			new Tuple<string, int[]>( "UR", new[]{ 51, 11 } ),
			new Tuple<string, int[]>( "UF", new[]{ 53,  2 } ),
			new Tuple<string, int[]>( "UL", new[]{ 49, 29 } ),
			new Tuple<string, int[]>( "DB", new[]{ 44, 26 } ),
			new Tuple<string, int[]>( "DR", new[]{ 42, 17 } ),
			new Tuple<string, int[]>( "DF", new[]{ 38,  8 } ),
			new Tuple<string, int[]>( "DL", new[]{ 40, 35 } )
		};

		/// <summary>
		/// Any exception while reading or converting becomes the returned message. SolverCode is
		/// assigned only when the solver call is reached.
		/// </summary>
		public string CubicSolver( string filepath )
		{
			// Slot 0 is left unused. Each face fills nine consecutive slots starting at its
			// offset, e.g. RIGHT fills 10 to 18 and UP fills 46 to 54.
			var block = new string[ 54+1 ];
			var cubeString = new Dictionary<string, string[]>();
			string result = string.Empty;
			try
			{
				using( var sr = new StreamReader( filepath, Encoding.UTF8 ) )
				{
					var json = DynamicJson.Parse( sr.ReadToEnd() );
					dynamic result_data = json[ "result_data" ];

					foreach( var compo in WebcamApp.Webcam.GridTable )
					{
						dynamic side = result_data[ compo.name ];
						string[] letters = new string[ 9 ];
						int idx = 0;
						// More than nine entries for a face would overrun letters; fewer leave null
						// stickers that fail the piece lookup.
						foreach( var item in side ) letters[ idx++ ] = item;
						cubeString[ compo.name ] = letters;
					}
				}

				// Only the first six GridTable entries are copied. Their names select the offset,
				// so GridTable order does not affect the layout.
				for( int i = 0; i < 6; i++ )
				{
					var compo = WebcamApp.Webcam.GridTable[ i ];
					string[] letters = cubeString[ compo.name ];
					int offset = 0;
					switch( compo.name )
					{
						case "FRONT": offset =  1; break;
						case "RIGHT": offset = 10; break;
						case "BACK" : offset = 19; break;
						case "LEFT" : offset = 28; break;
						case "DOWN" : offset = 37; break;
						case "UP"   : offset = 46; break;
					}
					for( int j = 0; j < 9; j++ )
					{
						block[ offset+j ] = letters[ j ];
					}
				}
				
				try
				{
					var state = GetState( block );
					var solver = new CubicSolver();
					SolverCode = solver.Solver( state, 6, 30, 3 );
					// A null or empty move string is reported as "Solution not found." rather than
					// as success.
					result = string.IsNullOrEmpty( SolverCode ) ? "Solution not found." : string.Empty;
				}
				catch( ApplicationException e )
				{
					result = e.Message;
				}
			}
			catch (Exception e)
			{
				result = e.Message;
			}
			return result;
		}

		/// <summary>
		/// For each corner slot k and then each edge slot k, finds which piece occupies it by
		/// matching its sticker letters against piece names in any order. That piece's index goes
		/// in cp or ep, and its twist goes in co or eo.
		/// </summary>
		internal State GetState( string[] block )
		{
			State state = new State();
			
			int k = 0;
			// コーナーの位置と向き
			foreach( var itemc in Corners )
			{
				string c0 = block[ itemc.Item2[ 0 ] ];
				string c1 = block[ itemc.Item2[ 1 ] ];
				string c2 = block[ itemc.Item2[ 2 ] ];
				// For example, if slot 0 reads "R", "F", "U", only "URF" contains all three
				// letters, so cp[0] = 2. If no piece matches, the result is -1 and the next line
				// throws; the outer catch reports that exception.
				int i = Array.FindIndex( Corners, x => 0 <= x.Item1.IndexOf( c0 ) && 0 <= x.Item1.IndexOf( c1 ) && 0 <= x.Item1.IndexOf( c2 ) );
				state.cp[ k ] = i;
				string c = Corners[ i ].Item1.Substring( 0, 1 );
				int[] cposi = Corners[ k ].Item2;
				// The piece's first letter is U or D. Orientation is the position within slot k's
				// facelet triple where that letter appears: 0, 1, or otherwise 2.
				state.co[ k ] = c == block[ cposi[ 0 ] ] ? 0 : ( c == block[ cposi[ 1 ] ] ? 1 : 2 );
				k++;
			}

			// エッジの位置と向き
			k = 0;
			foreach( var iteme in Edges )
			{
				string e0 = block[ iteme.Item2[ 0 ] ];
				string e1 = block[ iteme.Item2[ 1 ] ];
				int i = Array.FindIndex( Edges, x => 0 <= x.Item1.IndexOf( e0 ) && 0 <= x.Item1.IndexOf( e1 ) );
				state.ep[ k ] = i;
				string e = Edges[ i ].Item1.Substring( 0, 1 );
				int[] eposi = Edges[ k ].Item2;
				e0 = block[ eposi[ 0 ] ];
				// The first letter of an edge name is the piece's reference colour. Orientation is
				// 0 when slot k's first facelet shows that letter, otherwise 1.
				state.eo[ k ] = e0 == e ? 0 : 1;
				k++;
			}
			
			return state;
		}
		
	}
}
