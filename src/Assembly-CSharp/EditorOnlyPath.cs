// Editor-only asset paths; nothing of it is used in a player build (ItemQuantity imports it statically).
public static class EditorOnlyPath
{
}
