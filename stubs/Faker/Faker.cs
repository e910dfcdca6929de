// Stand-in for the Faker library (not served by NuGet): only the members that
// syrevik.generator calls. The work is handed on to the Bogus package, seeded
// from the Random that the generator passes in, so a seeded generator repeats.
using System;
using Bogus;

namespace Faker
{
    public class Name
    {
        private readonly Bogus.DataSets.Name _name = new Bogus.DataSets.Name();

        public Name(Random random)
        {
            _name.Random = new Randomizer(random.Next());
        }

        public string GetFirstName() { return _name.FirstName(); }

        public string GetLastName() { return _name.LastName(); }
    }

    public class Internet
    {
        private readonly Bogus.DataSets.Internet _internet = new Bogus.DataSets.Internet();

        public Internet(Random random)
        {
            _internet.Random = new Randomizer(random.Next());
        }

        // an address at a free mail provider; a null name takes a random one
        public string GetFreeEmail(string name) { return _internet.Email(name); }

        public string GetHttpUrl() { return "http://" + _internet.DomainName(); }
    }

    public class PhoneNumber
    {
        private readonly Bogus.DataSets.PhoneNumbers _phone = new Bogus.DataSets.PhoneNumbers();

        public PhoneNumber(Random random)
        {
            _phone.Random = new Randomizer(random.Next());
        }

        public string GetShortPhoneNumber() { return _phone.PhoneNumber("###-###-####"); }
    }
}
