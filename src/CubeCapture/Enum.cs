namespace CubeCapture
{
    /// <summary>
    /// 面コード(組立用)
    /// </summary>
    public enum FaceType
    {
        /// <summary>
        /// The first three codes pair opposite faces; the rest name the edge between two faces.
        /// </summary>
        UD,
        FB,
        LR,
        DF,
        DR,
        DB,
        DL,
        UF,
        UR,
        UB,
        UL,
        LF,
        LB,
        RF,
        RB
    }
    /// <summary>
    /// 解析ステップコード
    /// </summary>
    public enum StepCode
    {
        /// <summary>
        /// Declared in solving order, from the white edges to the solved cube.
        /// </summary>
        WhiteEdges, // 白エッジ
        WhiteCorners, // 白コーナー
        MidLayer, // ミッドレイヤー
        BlueCross, // 青クロス
        BlueCornersPos, // 青コーナー位置揃え
        BlueCorners, // 青コーナー
        BlueEdges, // 青エッジ
        CubeIsSolved // キューブ完成
    }
    /// <summary>
    /// 色コード: the face-button order Front, Right, Back, Left, Down, Up (Settings.ColorTable)
    /// </summary>
    public enum ColorCode
    {
        Red,
        Green,
        Orange,
        Blue,
        White,
        Yellow
    }
}
