/*
 * Conversion states of a list item; 未转换 is the item default and FfmpegTaskManager1 sets 开始转换 on
 * enqueue.
 */
namespace DaltaDor.MvvM.VM.ImageFormatVM
{
    /// <summary>
    /// 转换状态
    /// </summary>
    public enum SwitchingStateType
    {
        未转换,
        开始转换,
        转换成功,
        转换失败,
        停止转换
    }
}
