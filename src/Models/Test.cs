/*
 * Defines the Test record that TestController stores and patches, with Id as its key. The seed
 * data sets Property2 and Property2_id to the name and id of Detail 1.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace KenodGridWithOData.Models
{
    public class Test
    {
        public int Id { get; set; }

        public string Property1 { get; set; }
        public string Property2 { get; set; }
        public int? Property2_id { get; set; }
        public bool Property3 { get; set; }
        public DateTimeOffset? Property4 { get; set; }
    }
}
