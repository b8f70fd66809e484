/* Stand-in for user32.dll DrawFrameControl: a renderer that draws nothing, so the managed
   painting around it runs. */
int DrawFrameControl(void *hdc, void *rect, unsigned type, unsigned state)
{
    (void)hdc; (void)rect; (void)type; (void)state;
    return 1;
}
