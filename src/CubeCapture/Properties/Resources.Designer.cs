namespace CubeCapture.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CubeCapture.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string A_4Rotate {
            get {
                return ResourceManager.GetString("A_4Rotate", resourceCulture);
            }
        }
        
        public static string A_Color {
            get {
                return ResourceManager.GetString("A_Color", resourceCulture);
            }
        }
        
        public static string A_Color2 {
            get {
                return ResourceManager.GetString("A_Color2", resourceCulture);
            }
        }
        
        public static string A_Color3 {
            get {
                return ResourceManager.GetString("A_Color3", resourceCulture);
            }
        }
        
        public static string A_Color4 {
            get {
                return ResourceManager.GetString("A_Color4", resourceCulture);
            }
        }
        
        public static string A_Color5 {
            get {
                return ResourceManager.GetString("A_Color5", resourceCulture);
            }
        }
        
        public static string A_Color6 {
            get {
                return ResourceManager.GetString("A_Color6", resourceCulture);
            }
        }
        
        public static string A_Color7 {
            get {
                return ResourceManager.GetString("A_Color7", resourceCulture);
            }
        }
        
        public static string A_Comp {
            get {
                return ResourceManager.GetString("A_Comp", resourceCulture);
            }
        }
        
        public static string A_Corner {
            get {
                return ResourceManager.GetString("A_Corner", resourceCulture);
            }
        }
        
        public static string A_Corner10 {
            get {
                return ResourceManager.GetString("A_Corner10", resourceCulture);
            }
        }
        
        public static string A_Corner2 {
            get {
                return ResourceManager.GetString("A_Corner2", resourceCulture);
            }
        }
        
        public static string A_Corner3 {
            get {
                return ResourceManager.GetString("A_Corner3", resourceCulture);
            }
        }
        
        public static string A_Corner4 {
            get {
                return ResourceManager.GetString("A_Corner4", resourceCulture);
            }
        }
        
        public static string A_Corner5 {
            get {
                return ResourceManager.GetString("A_Corner5", resourceCulture);
            }
        }
        
        public static string A_Corner6 {
            get {
                return ResourceManager.GetString("A_Corner6", resourceCulture);
            }
        }
        
        public static string A_Corner7 {
            get {
                return ResourceManager.GetString("A_Corner7", resourceCulture);
            }
        }
        
        public static string A_Corner8 {
            get {
                return ResourceManager.GetString("A_Corner8", resourceCulture);
            }
        }
        
        public static string A_Corner9 {
            get {
                return ResourceManager.GetString("A_Corner9", resourceCulture);
            }
        }
        
        public static string A_Cross {
            get {
                return ResourceManager.GetString("A_Cross", resourceCulture);
            }
        }
        
        public static string A_Cube {
            get {
                return ResourceManager.GetString("A_Cube", resourceCulture);
            }
        }
        
        public static string A_Edge {
            get {
                return ResourceManager.GetString("A_Edge", resourceCulture);
            }
        }
        
        public static string A_Edge2 {
            get {
                return ResourceManager.GetString("A_Edge2", resourceCulture);
            }
        }
        
        public static string A_Edge3 {
            get {
                return ResourceManager.GetString("A_Edge3", resourceCulture);
            }
        }
        
        public static string A_Edge4 {
            get {
                return ResourceManager.GetString("A_Edge4", resourceCulture);
            }
        }
        
        public static string A_Edge5 {
            get {
                return ResourceManager.GetString("A_Edge5", resourceCulture);
            }
        }
        
        public static string A_Edge6 {
            get {
                return ResourceManager.GetString("A_Edge6", resourceCulture);
            }
        }
        
        public static string A_FMove {
            get {
                return ResourceManager.GetString("A_FMove", resourceCulture);
            }
        }
        
        public static string A_Layer {
            get {
                return ResourceManager.GetString("A_Layer", resourceCulture);
            }
        }
        
        public static string A_Layer2 {
            get {
                return ResourceManager.GetString("A_Layer2", resourceCulture);
            }
        }
        
        public static string A_Loop {
            get {
                return ResourceManager.GetString("A_Loop", resourceCulture);
            }
        }
        
        public static string A_Move {
            get {
                return ResourceManager.GetString("A_Move", resourceCulture);
            }
        }
        
        public static string A_Move2 {
            get {
                return ResourceManager.GetString("A_Move2", resourceCulture);
            }
        }
        
        public static string A_Move3 {
            get {
                return ResourceManager.GetString("A_Move3", resourceCulture);
            }
        }
        
        public static string A_Move4 {
            get {
                return ResourceManager.GetString("A_Move4", resourceCulture);
            }
        }
        
        public static string A_Move5 {
            get {
                return ResourceManager.GetString("A_Move5", resourceCulture);
            }
        }
        
        public static string A_Move6 {
            get {
                return ResourceManager.GetString("A_Move6", resourceCulture);
            }
        }
        
        public static string A_Move7 {
            get {
                return ResourceManager.GetString("A_Move7", resourceCulture);
            }
        }
        
        public static string A_Resolve {
            get {
                return ResourceManager.GetString("A_Resolve", resourceCulture);
            }
        }
        
        public static string A_RMove {
            get {
                return ResourceManager.GetString("A_RMove", resourceCulture);
            }
        }
        
        public static string A_Rotate {
            get {
                return ResourceManager.GetString("A_Rotate", resourceCulture);
            }
        }
        
        public static string A_Rotate2 {
            get {
                return ResourceManager.GetString("A_Rotate2", resourceCulture);
            }
        }
        
        public static string A_Rotate3 {
            get {
                return ResourceManager.GetString("A_Rotate3", resourceCulture);
            }
        }
        
        public static string A_Rotate4 {
            get {
                return ResourceManager.GetString("A_Rotate4", resourceCulture);
            }
        }
        
        public static string A_Solution {
            get {
                return ResourceManager.GetString("A_Solution", resourceCulture);
            }
        }
        
        public static string A_UnCorner {
            get {
                return ResourceManager.GetString("A_UnCorner", resourceCulture);
            }
        }
        
        public static string A_UnEdge {
            get {
                return ResourceManager.GetString("A_UnEdge", resourceCulture);
            }
        }
        
        public static string B_Calibration {
            get {
                return ResourceManager.GetString("B_Calibration", resourceCulture);
            }
        }
        
        public static string B_Check {
            get {
                return ResourceManager.GetString("B_Check", resourceCulture);
            }
        }
        
        public static string B_Constent {
            get {
                return ResourceManager.GetString("B_Constent", resourceCulture);
            }
        }
        
        public static string B_Load {
            get {
                return ResourceManager.GetString("B_Load", resourceCulture);
            }
        }
        
        public static string B_Reset {
            get {
                return ResourceManager.GetString("B_Reset", resourceCulture);
            }
        }
        
        public static string C_Blue {
            get {
                return ResourceManager.GetString("C_Blue", resourceCulture);
            }
        }
        
        public static string C_Green {
            get {
                return ResourceManager.GetString("C_Green", resourceCulture);
            }
        }
        
        public static string C_Orange {
            get {
                return ResourceManager.GetString("C_Orange", resourceCulture);
            }
        }
        
        public static string C_Red {
            get {
                return ResourceManager.GetString("C_Red", resourceCulture);
            }
        }
        
        public static string C_White {
            get {
                return ResourceManager.GetString("C_White", resourceCulture);
            }
        }
        
        public static string C_Yellow {
            get {
                return ResourceManager.GetString("C_Yellow", resourceCulture);
            }
        }
        
        public static string E_COLORS {
            get {
                return ResourceManager.GetString("E_COLORS", resourceCulture);
            }
        }
        
        public static string E_CubeFile {
            get {
                return ResourceManager.GetString("E_CubeFile", resourceCulture);
            }
        }
        
        public static string E_DEVICE {
            get {
                return ResourceManager.GetString("E_DEVICE", resourceCulture);
            }
        }
        
        public static string E_EMPTYDATA {
            get {
                return ResourceManager.GetString("E_EMPTYDATA", resourceCulture);
            }
        }
        
        public static string E_FILELOAD {
            get {
                return ResourceManager.GetString("E_FILELOAD", resourceCulture);
            }
        }
        
        public static string E_FILESAVE {
            get {
                return ResourceManager.GetString("E_FILESAVE", resourceCulture);
            }
        }
        
        public static string E_RESULTDATA {
            get {
                return ResourceManager.GetString("E_RESULTDATA", resourceCulture);
            }
        }
        
        public static string E_SCAN {
            get {
                return ResourceManager.GetString("E_SCAN", resourceCulture);
            }
        }
        
        public static string E_SCANNED {
            get {
                return ResourceManager.GetString("E_SCANNED", resourceCulture);
            }
        }
        
        public static string G_CALIBRATED_END {
            get {
                return ResourceManager.GetString("G_CALIBRATED_END", resourceCulture);
            }
        }
        
        public static string G_CHANGE1 {
            get {
                return ResourceManager.GetString("G_CHANGE1", resourceCulture);
            }
        }
        
        public static string G_CHANGE2 {
            get {
                return ResourceManager.GetString("G_CHANGE2", resourceCulture);
            }
        }
        
        public static string G_SCANNED_SIDE {
            get {
                return ResourceManager.GetString("G_SCANNED_SIDE", resourceCulture);
            }
        }
        
        public static string L_BACK {
            get {
                return ResourceManager.GetString("L_BACK", resourceCulture);
            }
        }
        
        public static string L_DOWN {
            get {
                return ResourceManager.GetString("L_DOWN", resourceCulture);
            }
        }
        
        public static string L_FName {
            get {
                return ResourceManager.GetString("L_FName", resourceCulture);
            }
        }
        
        public static string L_FRONT {
            get {
                return ResourceManager.GetString("L_FRONT", resourceCulture);
            }
        }
        
        public static string L_LEFT {
            get {
                return ResourceManager.GetString("L_LEFT", resourceCulture);
            }
        }
        
        public static string L_RIGHT {
            get {
                return ResourceManager.GetString("L_RIGHT", resourceCulture);
            }
        }
        
        public static string L_UP {
            get {
                return ResourceManager.GetString("L_UP", resourceCulture);
            }
        }
        
        public static string M_Calculate {
            get {
                return ResourceManager.GetString("M_Calculate", resourceCulture);
            }
        }
        
        public static string M_Face2 {
            get {
                return ResourceManager.GetString("M_Face2", resourceCulture);
            }
        }
        
        public static string M_FileFilter {
            get {
                return ResourceManager.GetString("M_FileFilter", resourceCulture);
            }
        }
        
        public static string M_FILESAVE {
            get {
                return ResourceManager.GetString("M_FILESAVE", resourceCulture);
            }
        }
        
        public static string M_Front {
            get {
                return ResourceManager.GetString("M_Front", resourceCulture);
            }
        }
        
        public static string M_Hist {
            get {
                return ResourceManager.GetString("M_Hist", resourceCulture);
            }
        }
        
        public static string M_Info {
            get {
                return ResourceManager.GetString("M_Info", resourceCulture);
            }
        }
        
        public static string M_LUR8 {
            get {
                return ResourceManager.GetString("M_LUR8", resourceCulture);
            }
        }
        
        public static string M_Open {
            get {
                return ResourceManager.GetString("M_Open", resourceCulture);
            }
        }
        
        public static string M_OpenFilter {
            get {
                return ResourceManager.GetString("M_OpenFilter", resourceCulture);
            }
        }
        
        public static string M_QUIT {
            get {
                return ResourceManager.GetString("M_QUIT", resourceCulture);
            }
        }
        
        public static string M_Save {
            get {
                return ResourceManager.GetString("M_Save", resourceCulture);
            }
        }
        
        public static string M_SCANEND {
            get {
                return ResourceManager.GetString("M_SCANEND", resourceCulture);
            }
        }
        
        public static string M_SendData {
            get {
                return ResourceManager.GetString("M_SendData", resourceCulture);
            }
        }
        
        public static string M_Solution {
            get {
                return ResourceManager.GetString("M_Solution", resourceCulture);
            }
        }
        
        public static string M_State {
            get {
                return ResourceManager.GetString("M_State", resourceCulture);
            }
        }
        
        public static string M_Stop {
            get {
                return ResourceManager.GetString("M_Stop", resourceCulture);
            }
        }
        
        public static string M_TEXTOUT {
            get {
                return ResourceManager.GetString("M_TEXTOUT", resourceCulture);
            }
        }
        
        public static string M_Title {
            get {
                return ResourceManager.GetString("M_Title", resourceCulture);
            }
        }
        
        public static string M_Total {
            get {
                return ResourceManager.GetString("M_Total", resourceCulture);
            }
        }
        
        public static string M_Upper {
            get {
                return ResourceManager.GetString("M_Upper", resourceCulture);
            }
        }
        
        public static string T_BACK {
            get {
                return ResourceManager.GetString("T_BACK", resourceCulture);
            }
        }
        
        public static string T_Calibration {
            get {
                return ResourceManager.GetString("T_Calibration", resourceCulture);
            }
        }
        
        public static string T_Check {
            get {
                return ResourceManager.GetString("T_Check", resourceCulture);
            }
        }
        
        public static string T_Constent {
            get {
                return ResourceManager.GetString("T_Constent", resourceCulture);
            }
        }
        
        public static string T_DOWN {
            get {
                return ResourceManager.GetString("T_DOWN", resourceCulture);
            }
        }
        
        public static string T_Face2 {
            get {
                return ResourceManager.GetString("T_Face2", resourceCulture);
            }
        }
        
        public static string T_FName {
            get {
                return ResourceManager.GetString("T_FName", resourceCulture);
            }
        }
        
        public static string T_FRONT {
            get {
                return ResourceManager.GetString("T_FRONT", resourceCulture);
            }
        }
        
        public static string T_LEFT {
            get {
                return ResourceManager.GetString("T_LEFT", resourceCulture);
            }
        }
        
        public static string T_Load {
            get {
                return ResourceManager.GetString("T_Load", resourceCulture);
            }
        }
        
        public static string T_Reset {
            get {
                return ResourceManager.GetString("T_Reset", resourceCulture);
            }
        }
        
        public static string T_RIGHT {
            get {
                return ResourceManager.GetString("T_RIGHT", resourceCulture);
            }
        }
        
        public static string T_SETTING {
            get {
                return ResourceManager.GetString("T_SETTING", resourceCulture);
            }
        }
        
        public static string T_UP {
            get {
                return ResourceManager.GetString("T_UP", resourceCulture);
            }
        }
        
        public static string TITLE {
            get {
                return ResourceManager.GetString("TITLE", resourceCulture);
            }
        }
        
        public static string W_COMPLETION {
            get {
                return ResourceManager.GetString("W_COMPLETION", resourceCulture);
            }
        }
        
        public static string W_Face2 {
            get {
                return ResourceManager.GetString("W_Face2", resourceCulture);
            }
        }
        
        public static string W_SAMECOLOR {
            get {
                return ResourceManager.GetString("W_SAMECOLOR", resourceCulture);
            }
        }
        
        public static string W_SAMENAME {
            get {
                return ResourceManager.GetString("W_SAMENAME", resourceCulture);
            }
        }
    }
}
