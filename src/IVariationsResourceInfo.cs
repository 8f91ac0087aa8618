/*
 * Lists named sprite variations and tracks which one is selected, by index.
 */
using System.Collections.Generic;

public interface IVariationsResourceInfo
{ 
    public List<NamedSprite> GetVariationsData();  
    public void SelectVariantData(int index);
    public int GetSelectedIndex();
}
