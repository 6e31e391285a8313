namespace com.amazon.s3 {
  /// <summary> Container for a Bucket item. </summary>
  public class Bucket {
    /// <summary> The name of this Bucket. </summary>
    private string name;
    /// <summary> The date this bucket was created. </summary>
    private System.DateTime creationDate;

    // Properties - exposing private properties to clients who only need read-access.

    /// <summary> Get - The name of the bucket. </summary>
    public string Name { get { return name; } }
    /// <summary> Get - The datetime when this bucket was created. </summary>
    public System.DateTime CreationDate { get { return creationDate; } }

    // Constructors

    /// <summary> Constructor. </summary>
    /// <param name="name"> The name of the bucket. </param> <param name="creationDate"> The creation date. </param>
    public Bucket (
		    string name,
		    System.DateTime creationDate
		    ) {
      this.name = name;
      this.creationDate = creationDate;
    }
    /// <summary> Constructor - parses xml for bucket. </summary>
    /// <param name="node"> xml node for bucket. </param>
    public Bucket (System.Xml.XmlNode node) {
      // Child elements other than Name and CreationDate are ignored. If one of them is missing,
      // the name stays null or the date stays at its default DateTime value.
      foreach(System.Xml.XmlNode currentNode in node.ChildNodes){
	if (currentNode.Name.Equals("Name") ) {
	  name = Utils.getXmlChildText(currentNode);
	}
	else if (currentNode.Name.Equals("CreationDate") ) {
	  string dateString = Utils.getXmlChildText(currentNode);
	  // The date text is turned into a DateTime by Utils.parseDate.
	  creationDate = Utils.parseDate(dateString);
	}
      }
    }
  }
}
