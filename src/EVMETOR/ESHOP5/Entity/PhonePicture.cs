using System;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// A picture shown in the phone app, as listed to the client.
    /// </summary>
    public class PhonePicture
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int Sort { get; set; }

        public string Position { get; set; }

        public string PituresPath { get; set; }

        public DateTime? OperDate { get; set; }

        public string OperId { get; set; }
    }
}
