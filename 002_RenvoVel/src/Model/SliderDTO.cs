/*
 * Holds a slider's numeric type, an optional entity Id and dynamic parameters.
 */
using System;

namespace RenvoVel.Model
{
    public class SliderDTO : BaseDTO
    {
        public int Type { get; set; }
        public Guid? EntityId { get; set; }
        public dynamic SliderParams { get; set; }
        
    }
}
