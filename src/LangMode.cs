namespace Prophecy
{
    /// <summary>界面语言：Auto 跟随系统，Zh / En 强制中文或英文（见 L10n.IsChinese）。</summary>
    public enum LangMode
    {
        Auto,
        Zh,
        En
    }
}
