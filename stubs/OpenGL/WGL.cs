// Stand-in for the OpenGL renderer's context calls: it draws nothing.
namespace OpenGL
{
    public static class WGL
    {
        public static bool wglMakeCurrent(uint dc, uint rc) { return true; }
        public static bool wglSwapBuffers(uint dc) { return true; }
    }
}
