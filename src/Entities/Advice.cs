namespace PackageAdvicesService.Entities
{
    /// <summary>
    /// Id is assigned by the service when the advice is first submitted.
    /// </summary>
    public class Advice
    {
        public int Id { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public int Range { get; set; }
    }
}
