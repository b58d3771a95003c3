/*
 * Describes one language choice: its display name, enum value and selection state.
 */
using evranex.com.magic.enums;

namespace evranex.com.magic.vo
{
    public class LanguageItemVO
    {
        public string Name { get; set; }
        public Languages Language { get; set; }
        public bool Selected { get; set; }
        
    }
}
