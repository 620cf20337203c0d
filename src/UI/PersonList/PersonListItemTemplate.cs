/*
 * Person-specific list item base that passes the person to ListItemTemplate.
 */
namespace AldeTro.UI.PersonList
{
    public abstract class PersonListItemTemplate : ListItemTemplate<Person>
    {
        public PersonListItemTemplate(Person person)
            : base(person)
        {
        }
    }
}
