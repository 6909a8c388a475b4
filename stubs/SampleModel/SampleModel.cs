// Sample datastore model for trying the compare tool: built against the datastore stand-in, its .dll has a
// .pdb beside it, and its two upgrade scripts build the model that stubs/sample.xml is compared with.
using System;
using Blueprint41;

namespace Sample
{
    public partial class SampleModel : DatastoreModel<SampleModel>
    {
        [Version(1, 0, 0)]
        public void Initial()
        {
            AddEntity("Person", "Person", "11111111-0000-0000-0000-000000000001")
                .AddProperty("Uid", typeof(string), false, "11111111-0000-0000-0001-000000000001")
                .AddProperty("Name", typeof(string), true, "11111111-0000-0000-0001-000000000002")
                .AddProperty("Age", typeof(int), true, "11111111-0000-0000-0001-000000000003")
                .AddProperty("Email", typeof(string), true, "11111111-0000-0000-0001-000000000004")
                .SetKey("Uid");

            AddEntity("City", "City", "11111111-0000-0000-0000-000000000002")
                .AddProperty("Uid", typeof(string), false, "11111111-0000-0000-0002-000000000001")
                .AddProperty("Name", typeof(string), true, "11111111-0000-0000-0002-000000000002")
                .SetKey("Uid");

            AddEntity("Company", "Company", "11111111-0000-0000-0000-000000000003")
                .AddProperty("Uid", typeof(string), false, "11111111-0000-0000-0003-000000000001")
                .AddProperty("Name", typeof(string), true, "11111111-0000-0000-0003-000000000002")
                .SetKey("Uid");

            AddEntity("Invoice", "Invoice", "11111111-0000-0000-0000-000000000004")
                .AddProperty("Uid", typeof(string), false, "11111111-0000-0000-0004-000000000001")
                .AddProperty("Amount", typeof(decimal), false, "11111111-0000-0000-0004-000000000002")
                .SetKey("Uid");

            AddRelationship("PERSON_LIVES_IN", "22222222-0000-0000-0000-000000000001", "Person", "Residents", PropertyType.Collection, "City", "City", PropertyType.Lookup);
            AddRelationship("PERSON_WORKS_AT", "22222222-0000-0000-0000-000000000002", "Person", "Employees", PropertyType.Collection, "Company", "Employer", PropertyType.Lookup);
        }

        [Version(1, 2, 3)]
        public void AddColors()
        {
            AddEntity("Color", "Color", "11111111-0000-0000-0000-000000000005")
                .AddProperty("Uid", typeof(string), false, "11111111-0000-0000-0005-000000000001")
                .AddProperty("Name", typeof(string), true, "11111111-0000-0000-0005-000000000002")
                .SetKey("Uid")
                .AddStaticData("33333333-0000-0000-0000-000000000001", "Uid", "1", "Name", "Red")
                .AddStaticData("33333333-0000-0000-0000-000000000002", "Uid", "2", "Name", "Green")
                .AddStaticData("33333333-0000-0000-0000-000000000003", "Uid", "3", "Name", "Blue");
        }
    }
}
