using Misc;

namespace BriveNia
{
    // 修正AD值，positive方向从end_grid-1往前较正数据,，negative方向从start_grid开始往后修正数据
    public delegate void CorrectADsHandler(DIRECTION direction, int start_grid, int[] dat);
}
