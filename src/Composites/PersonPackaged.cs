
/*
 * Bundles a Person with an array of PersonRole, a FloatTrainer, an Address and an array of
 * CommsNumber. The arrays stay null until they are assigned.
 */
namespace AldeTro.Composites
{
    public class PersonPackaged
    {
        #region Properties
            public Person Person { get; set; }
            public PersonRole[] PersonRoles { get; set; }
            public FloatTrainer FloatTrainer { get; set; }
            public Address Address { get; set; }
            public CommsNumber[] CommsNumbers { get; set; }
        #endregion
    }
}
