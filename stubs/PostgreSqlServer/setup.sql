-- Stands in for the data server's SQL Server database: the sample schema (run by setup.sh; drops and
-- recreates it). Two related tables, a sequence and the lock table that the lock provider uses.
drop schema if exists sales cascade;
drop schema if exists it cascade;
create schema sales;
create schema it;

create table sales.customer (
  id bigint primary key,
  name varchar(50) not null,
  city varchar(50) default 'Bern',
  note text,
  created_at timestamp not null default localtimestamp);
comment on column sales.customer.name is 'Name of the customer';

create table sales.orders (
  id bigint primary key,
  customer_id bigint not null references sales.customer (id),
  amount numeric(12, 2) not null default 0,
  quantity integer,
  deleted_ smallint not null default 0,
  row_no bigint generated always as identity);

create sequence sales.order_seq start with 1000;

create table it.objectlocks (
  db_name varchar(100) not null,
  schema_name varchar(100) not null,
  table_name varchar(100) not null,
  lock_id varchar(100) not null,
  user_identifier varchar(100) not null,
  application_name varchar(100) not null,
  session_id varchar(100) not null,
  locked_at timestamp not null,
  locked_until timestamp not null,
  primary key (db_name, schema_name, table_name, lock_id));

insert into sales.customer (id, name, city) values (1, 'Muster AG', 'Bern'), (2, 'Beispiel GmbH', 'Basel'), (3, 'Probe SA', 'Genf');
insert into sales.orders (id, customer_id, amount, quantity) values (10, 1, 120.50, 3), (11, 1, 80, 1), (12, 2, 15.25, 5);

create function sales.order_total(customer bigint, out total numeric, out order_count bigint) language sql stable as
  'select coalesce(sum(amount), 0), count(*) from sales.orders where customer_id = customer and deleted_ = 0';
