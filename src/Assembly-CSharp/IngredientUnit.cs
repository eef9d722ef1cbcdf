/// <summary>
/// Units an ingredient amount can be measured in; values run from zero in declaration order.
/// </summary>
public enum IngredientUnit
{
    Spoon,
    Cup,
    Bowl,
    Piece,
}
