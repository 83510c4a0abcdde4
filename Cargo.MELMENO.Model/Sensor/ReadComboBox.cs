/*
 * Pairs a numeric Id with a display Name.
 */
namespace Cargo.MELMENO.Model.Sensor
{
    public class ReadComboBox
    {
        #region Public Properties

        public int Id { get; set; }

        public string Name { get; set; }

        #endregion
    }
}
