/*
 * Represents a cube as four arrays: the corner and edge positions (permutation) and their twists
 * (orientation). apply_move composes this state with a move that is written in the same four-array
 * form and returns a new State. is_solved checks that every twist is zero and every position array
 * reads 0, 1, 2 in order.
 */
using System.Linq;

namespace CubicSolver {
	public class State {
		public const int NUM_CORNERS = 8;
		public const int NUM_EDGES = 12;

		public int[] cp;   // corner permuataion
		public int[] co;   // corner orientation
		public int[] ep;   // edge permuataion
		public int[] eo;   // edge orientation
		public State() {
			cp = new int[NUM_CORNERS];
			co = new int[NUM_CORNERS];
			ep = new int[NUM_EDGES];
			eo = new int[NUM_EDGES];
		}

		/// <summary>
		/// Stores the given arrays themselves rather than copies, so later changes to them show up
		/// in this State.
		/// </summary>
		public State(int[] cp, int[] co, int[] ep, int[] eo) {
			this.cp = cp;
			this.co = co;
			this.ep = ep;
			this.eo = eo;
		}

		// このStateに moveを適用し、新しいStateを返す
		public State apply_move(State move) {
			State new_cube = new State();
			// 各パーツのインデックスを付け替えて更新する
			int index = 0;
			foreach (int c in move.cp) {    // corner permuataion
				new_cube.cp[index++] = cp[c];
			}
			index = 0;
			foreach (int c in move.cp) {    // corner orientation
				new_cube.co[index] = (co[c] + move.co[index]) % 3;
				index++;
			}
			index = 0;
			foreach (int e in move.ep) {    // edge permuataion
				new_cube.ep[index++] = ep[e];
			}
			index = 0;
			foreach (int e in move.ep) {    // edge orientation
				new_cube.eo[index] = (eo[e] + move.eo[index]) % 2;
				index++;
			}
			return new_cube;
		}

		public bool isSolved {
			get => is_solved(this);
		}
		// 各パーツが揃ってるか 座標 cp,ep と 方向 co,eo の４パターンで判定する
		public static bool is_solved(State state) {
			foreach (int eo in state.eo) {  // 各エッジの方向は 0 でないと不正解
				if (eo != 0) {
					return false;
				}
			}
			foreach (int co in state.co) {  // 各コーナーの方向は 0 でないと不正解
				if (co != 0) {
					return false;
				}
			}
			int index = 0;
			foreach (int ep in state.ep) {  // 各エッジの位置は index 番目から順並びでないと不正解
				if (index != ep) {
					return false;
				}
				index++;
			}
			index = 0;
			foreach (int cp in state.cp) {  // 各コーナーの位置は index 番目から順並びでないと不正解
				if (index != cp) {
					return false;
				}
				index++;
			}
			return true;
		}
		public override string ToString() {
			return string.Format("cp:[ {0} ]\nco:[ {1} ]\nep:[ {2} ]\neo:[ {3} ]", string.Join(" ", cp), string.Join(" ", co), string.Join(" ", ep), string.Join(" ", eo));
		}
	}
}
