namespace GlobalTypes.Configurations.SIP
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// The ARS (Advanced Routing System)
    /// </summary>
    public class ARS
    {
        /// <summary>
        /// Gets or sets the A rs_ items.
        /// </summary>
        public List<ARS_Item> aRS_Items { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ARS"/> class.
        /// </summary>
        public ARS()
        {
            // Starts with an empty list so callers can add routing entries without a null check.
            this.aRS_Items = new List<ARS_Item>();
        }
    }
}
