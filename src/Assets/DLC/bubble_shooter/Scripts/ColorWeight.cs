namespace QuameVio.BubbleShooter
{
    // A colour the bubble queue may draw and its weight.
    public class ColorWeight
    {
        public BubbleColorMask color;
        public float weight;

        public ColorWeight(BubbleColorMask color, float weight)
        {
            this.color = color;
            this.weight = weight;
        }
    }
}
