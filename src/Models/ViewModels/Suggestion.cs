namespace JalsaVel.Models.ViewModels
{
    /// <summary>
    /// An autocomplete suggestion: the item's id and its label.
    /// </summary>
    public class Suggestion<T>
    {
        public int id { get; set; }
        public T label { get; set; }

        public Suggestion(int id, T label)
        {
            this.id = id;
            this.label = label;
        }
    }
}
