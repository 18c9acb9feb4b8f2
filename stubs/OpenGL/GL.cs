// Stand-in for the OpenGL renderer: it draws nothing. It holds only the constants and calls that
// the project makes, so the slice and ray-cast images are still computed.
namespace OpenGL
{
    public static class GL
    {
        public const uint GL_COLOR_BUFFER_BIT = 0x00004000;
        public const uint GL_DEPTH_BUFFER_BIT = 0x00000100;
        public const uint GL_PROJECTION = 0x1701;
        public const uint GL_MODELVIEW = 0x1700;
        public const uint GL_TEXTURE_2D = 0x0DE1;
        public const uint GL_UNPACK_ALIGNMENT = 0x0CF5;
        public const uint GL_TEXTURE_MAG_FILTER = 0x2800;
        public const uint GL_TEXTURE_MIN_FILTER = 0x2801;
        public const uint GL_LINEAR = 0x2601;
        public const uint GL_TEXTURE_ENV = 0x2300;
        public const uint GL_TEXTURE_ENV_MODE = 0x2200;
        public const uint GL_REPLACE = 0x1E01;
        public const uint GL_RGB = 0x1907;
        public const uint GL_UNSIGNED_BYTE = 0x1401;
        public const uint GL_QUADS = 0x0007;

        public static void glClear(uint mask) { }
        public static void glViewport(int x, int y, int width, int height) { }
        public static void glMatrixMode(uint mode) { }
        public static void glLoadIdentity() { }
        public static void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar) { }
        public static void glBindTexture(uint target, uint texture) { }
        public static void glPixelStorei(uint pname, int param) { }
        public static void glTexParameteri(uint target, uint pname, uint param) { }
        public static void glTexEnvf(uint target, uint pname, float param) { }
        /// <summary>
        /// This stub ignores the pixels, whereas OpenGL copies them into the bound texture, so
        /// nothing computed by the slicer or ray casters ever reaches the screen here.
        /// </summary>
        public static void glTexImage2D(uint target, int level, int internalFormat, int width, int height, int border, uint format, uint type, byte[] pixels) { }
        public static void glEnable(uint cap) { }
        public static void glBegin(uint mode) { }
        public static void glEnd() { }
        public static void glTexCoord2f(float s, float t) { }
        public static void glVertex2f(float x, float y) { }
        public static void glFlush() { }
    }
}
