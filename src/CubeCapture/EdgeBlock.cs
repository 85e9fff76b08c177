/*
 * Stores an edge's two facelet numbers and derives each one's color by integer division by eight,
 * so facelet 13 gives color 1.
 */
namespace CubeCapture
{
	public class EdgeBlock
	{
		public int FaceNo1 { get; private set; }
		public int FaceNo2 { get; private set; }

		public int FaceColor1 { get; private set; }
		public int FaceColor2 { get; private set; }

		public EdgeBlock(int faceNo1, int faceNo2)
		{
			FaceNo1 = faceNo1;
			FaceNo2 = faceNo2;

			FaceColor1 = FaceNo1 / 8;
			FaceColor2 = FaceNo2 / 8;
		}
	}
}
